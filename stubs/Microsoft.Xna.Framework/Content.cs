// Stand-in for XNA 4.0's content pipeline namespace (Microsoft.Xna.Framework.Content), which the
// game imports but does not use.
namespace Microsoft.Xna.Framework.Content
{
	internal static class ContentPipeline
	{
	}
}
