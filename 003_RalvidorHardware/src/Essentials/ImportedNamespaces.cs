// Namespaces the hardware layer's files import although they use no type from them; declaring
// them lets those using directives resolve.
namespace Ralvidor.Essentials.FTDI { }
namespace Ralvidor.Essentials.Scanner { }
namespace Ralvidor.Essentials.MathObjects { }
namespace Ralvidor.Essentials.Markers.Filter { }
