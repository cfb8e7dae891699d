using System;
using System.Linq;
using System.Text;

namespace Ralvidor.CommonData
    {
    /// <summary>
    /// Аргументы события на управление каналами.
    /// </summary>
    public class ChannelOperationEventArgs : EventArgs
        {

        /// <summary>
        /// Id, выполнившего операция, клиента.
        /// </summary>
        public string sessionID;

        /// <summary>
        /// Флаг, обозначающий, что произошло изменение масштаба просмотра. 
        /// </summary>
        public bool ZoomChanged;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="sessionID">Значение, передаваемое в sessionID класса.</param>
        /// <param name="ZoomChanged">Значение, передаваемое в ZoomChanged класса.</param>
        public ChannelOperationEventArgs(string sessionID, bool ZoomChanged)
            {
            // The ID of the client session that performed the channel operation, as a string.
            this.sessionID = sessionID;
            this.ZoomChanged = ZoomChanged;
            }
        }

    /// <summary>
    /// Аргументы события на закрытие входного устройства.
    /// </summary>
    public class TerminateInputEventArgs : EventArgs
        {

        /// <summary>
        /// Флаг, указающий, что операция была инициирована пользователем.
        /// </summary>
        public bool UserAction;

        /// <summary>
        /// Флаг полного закрытия.
        /// </summary>
        public bool FullTerminate;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="UserAction">Значение, передаваемое в UserAction класса.</param>
        /// <param name="FullTerminate">Значение, передаваемое в FullTerminate класса.</param>
        public TerminateInputEventArgs(bool UserAction, bool FullTerminate)
            {
            // UserAction separates user-initiated closes from programmatic ones. FullTerminate
            // marks a complete close rather than a partial stop.
            this.UserAction = UserAction;
            this.FullTerminate = FullTerminate;
            }
        }

    /// <summary>
    /// Аргументы события на изменения даты/времени сессии.
    /// </summary>
    public class DateTimeChangedEventArgs : EventArgs
        {

        /// <summary>
        /// Режим времени.
        /// </summary>
        public TimeMode Mode;

        /// <summary>
        /// Текущее время.
        /// </summary>
        public DateTime dateTime;

        /// <summary>
        /// Стартовое время.
        /// </summary>
        public DateTime startdateTime;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="Mode">Значение, передаваемое в Mode класса.</param>
        /// <param name="dateTime">Значение, передаваемое в dateTime класса.</param>
        /// <param name="startdateTime">Значение, передаваемое в startdateTime класса.</param>
        public DateTimeChangedEventArgs(TimeMode Mode, DateTime dateTime, DateTime startdateTime)
            {
            // Carries the time mode together with both the current and the start time, so handlers
            // can work out elapsed time without asking the session.
            this.Mode = Mode;
            this.dateTime = dateTime;
            this.startdateTime = startdateTime;
            }
        }

    /// <summary>
    /// Аргументы события на команду, относящуюся к работе модуля импеданса.
    /// </summary>
    public class ImpedanceEventArgs : EventArgs
        {

        /// <summary>
        /// Команда импеданса.
        /// </summary>
        public ImpedanceCommand command;

        /// <summary>
        /// Пороговое значение.
        /// </summary>
        public int ThresholdValue;

        /// <summary>
        /// Набор критических состояний импеданса.
        /// </summary>
        public ImpedanceCriticalStates CriticalStates;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="command">Значение, передаваемое в command класса.</param>
        /// <param name="ThresholdValue">Значение, передаваемое в ThresholdValue класса.</param>
        /// <param name="CriticalStates">Значение, передаваемое в CriticalStates класса.</param>
        public ImpedanceEventArgs(ImpedanceCommand command, int ThresholdValue, ImpedanceCriticalStates CriticalStates)
            {
            // ThresholdValue and CriticalStates travel with the command, so a handler needs no
            // other state to evaluate it.
            this.command = command;
            this.ThresholdValue = ThresholdValue;
            this.CriticalStates = CriticalStates;
            }
        }

    /// <summary>
    /// Аргументы события на изменения параметров, относящихся к работе модуля импеданса.
    /// </summary>
    public class ImpedanceOptionsChangedEventArgs : EventArgs
        {

        /// <summary>
        /// Режим изменений.
        /// </summary>
        public ImpedanceOptionsChangeMode Mode;

        /// <summary>
        /// Класс со скейлом отображения импеданса.
        /// </summary>
        public GradientScale Scale;

        /// <summary>
        /// Пороговое значение.
        /// </summary>
        public int ThresholdValue;

        /// <summary>
        /// Флаг инициализации.
        /// </summary>
        public bool Initializing;



        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="Mode">Значение, передаваемое в Mode класса.</param>
        /// <param name="Scale">Значение, передаваемое в Scale класса.</param>
        /// <param name="ThresholdValue">Значение, передаваемое в ThresholdValue класса.</param>
        /// <param name="Initializing">Значение, передаваемое в Initializing класса.</param>
        public ImpedanceOptionsChangedEventArgs(ImpedanceOptionsChangeMode Mode, GradientScale Scale, int ThresholdValue, bool Initializing)
            {
            this.Mode = Mode;
            // Scale may be null, and ToString allows for that.
            this.Scale = Scale;
            this.ThresholdValue = ThresholdValue;
            this.Initializing = Initializing;
            }

        public override string ToString()
            {

            StringBuilder sb = new StringBuilder();
            // Gives text such as "Mode X Scale name file Threshold 50". The Scale part is present
            // only when Scale is not null.
            sb.Append("Mode " + Mode.ToString() + " ");

            if (this.Scale != null)
                {
                sb.Append("Scale " + Scale.Parameters.Name + " " + Scale.Parameters.CompactFileName + " ");
                }

            sb.Append("Threshold " + ThresholdValue.ToString());
            return sb.ToString();
            }
        }
    }
