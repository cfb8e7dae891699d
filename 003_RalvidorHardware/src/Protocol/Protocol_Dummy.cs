using System.Collections.Generic;
namespace Ralvidor.Hardware
{
	/// <summary>
	/// Протокол работы с пустым шаблоном
	/// </summary>
	internal class Protocol_Void : Protocol_Base, IConnectable
	{
		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="Description">Описание устройства</param>
		public Protocol_Void(DeviceDescription Description)
			: base(Description)
		{
		}
		bool IConnectable.Open()
		{
			return true;
		}
		bool IConnectable.Close(bool ShutDown)
		{
			return true;
		}
		/// <summary>
		/// The template never exposes any device, so the caller's list is only cleared.
		/// </summary>
		bool IConnectable.List(ref List<DeviceDescription> Descriptions)
		{
			Descriptions.Clear();
			return true;
		}
	}
}
