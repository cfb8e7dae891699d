using System.Xml.Serialization;

namespace Ralvidor.CommonData.ERP.Data
{
}
