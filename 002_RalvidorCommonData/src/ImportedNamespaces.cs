// Namespaces that files of this library import but use nothing from. They are declared here,
// empty, so that those using directives resolve; MNTG.Emb, CommonTools, CodecInfoLib and
// Ralvidor.iMedia are outside libraries of which nothing is needed.
namespace Ralvidor.Extensions { }
namespace Ralvidor.Ipp { }
namespace Ralvidor.iMedia { }
namespace Ralvidor.Essentials.Signals { }
namespace Ralvidor.Essentials.NumberFormatting { }
namespace Ralvidor.Essentials.ConsoleAPI { }
namespace Ralvidor.CommonData.DrawingToolbox { }
namespace Ralvidor.CommonData.Montage { }
namespace Ralvidor.CommonData.PresenterValueContainers { }
namespace MNTG.Emb { }
namespace CommonTools { }
namespace CodecInfoLib { }
namespace Ralvidor.Essentials.Audio { }
