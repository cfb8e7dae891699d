using Ralvidor.Ipp;
using System.Xml.Serialization;

namespace Ralvidor.CommonData.Trends
{
}
