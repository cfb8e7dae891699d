namespace Ralvidor.ERP
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections.Concurrent;
	using System.IO;
	using System.ServiceModel;
	using Ralvidor.CommonData;
	using Ralvidor.CommonData.ERP;
	using Ralvidor.CommonData.ERP.Data;
	using Ralvidor.CommonData.XmlSerialization;
	using Ralvidor.ERP.Data;
	using Ralvidor.ERP.ErrorHandling;
	using Commands = Ralvidor.ERP.Data.Commands;
	using COMERP = Ralvidor.CommonData.ERP;

	/// <summary>
	/// Класс, который будет обрабатывать запросы на стороне сервера.
	/// </summary>
	/// <remarks>
	/// Единственный экземпляр сервиса; методы могут вызываться из нескольких потоков одновременно.
	/// </remarks>
	[ServiceBehavior( InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple )]
	public class ManagerService : IManagerService
	{
		/// <summary>
		/// Set once through SetController; every service member dereferences it, so no call may
		/// arrive before it is assigned.
		/// </summary>
		private ErpModuleController controller;

		internal void SetController( ErpModuleController controller )
		{
			this.controller = controller;
		}

		#region IManagerService Members
		/// <summary>
		/// Открыть окно ERP
		/// </summary>
		public void Init()
		{
			// Almost every query restarts controller.Timer, so the timer measures time since the
			// client last reached the service.
			controller.Timer.Restart();
			controller.Window.Init();
		}

		/// <summary>
		/// Приостановить окно ERP
		/// </summary>
		public void Pause()
		{
			controller.Timer.Restart();
			controller.Window.Pause( ERPState.Waiting );
		}

		/// <summary>
		/// Показать виндоу ERP
		/// </summary>
		public void Resume()
		{
			controller.Timer.Restart();
			controller.Window.Resume();
		}

		// для дебаггинга
		/// <summary>
		/// Только перезапускает таймер; время не используется.
		/// </summary>
		/// <remarks>Используется для дебаггинга.</remarks>
		/// <param name="time">указанное время перемотки</param>
		public void SetTestTime(TimeSpan time)
		{
			controller.Timer.Restart();
		}

		/// <summary>
		/// Полностью завершить работу виндоу ERP
		/// </summary>
		public void Stop()
		{
			// The window is exited before its log is written, so the log covers the whole run.
			controller.Window.Exit();
			controller.Window.Log();
		}

		/// <summary>
		/// Получить количество показанных триалов
		/// </summary>
		/// <returns>количество показанных триалов</returns>
		public int GetShownTrialsCount()
		{
			controller.Timer.Restart();
			return controller.State.ShownTrials.Count;
		}

		/// <summary>
		/// Запросить время начала триала с соотв. порядковым номером
		/// </summary>
		/// <param name="index">порядковый номер триала</param>
		/// <returns>время начала триала</returns>
		public DateTime GetTrialStartTime( int index )
		{
			controller.Timer.Restart();
			// The index is passed straight to the list; an index at or past ShownTrials.Count
			// throws ArgumentOutOfRangeException back to the client.
			return controller.State.ShownTrials[ index ];
		}

		/// <summary>
		/// Запросить ID обработанного (по указанному номеру) триала
		/// </summary>
		/// <param name="index">порядковый номер триала</param>
		/// <returns>ID триала</returns>
		public string GetTrialID( int index )
		{
			controller.Timer.Restart();
			// Trials are numbered by their order among StartTrialCommand entries in the command
			// list, not by position in Test.Trials.
			return controller.Test.Commands.OfType<Commands.StartTrialCommand>().ElementAt( index ).ID;
		}

		/// <summary>
		/// Запросить Label обработанного (по указанному номеру) триала 
		/// </summary>
		/// <param name="index">порядковый номер триала</param>
		/// <returns>Label триала</returns>
		public int GetTrialLabel( int index )
		{
			controller.Timer.Restart();
			// Single throws if no trial or more than one trial has this ID, so trial IDs must be
			// unique within the test.
			return controller.Test.Trials.Single( x => x.ID == controller.Test.Commands.OfType<Commands.StartTrialCommand>().ElementAt( index ).ID ).Label;
		}

		/// <summary>
		/// Запросить количество обработанных (найденных) триалов
		/// </summary>
		/// <returns>количество триалов</returns>
		public int GetTrialsCount()
		{
			controller.Timer.Restart();
			// Counts StartTrialCommand entries, so a trial started twice counts twice.
			return controller.Test.Commands.OfType<Commands.StartTrialCommand>().Count();
		}

		/// <summary>
		/// Запросить состояние процесса ERP 
		/// </summary>
		/// <remarks>Клиент ждёт, пока произойдет изменение состояния ERP (if state_old != state_new)</remarks>
		public ERPState State
		{
			get
			{
				controller.Timer.Restart();
				return controller.State.ERPState;
			}
			set
			{
				// The setter does not restart the timer, unlike the getter.
				controller.State.ERPState = value;
			}
		}

		/// <summary>
		/// Запросить процент операций, выполненных на стадии загрузки
		/// </summary>
		public float GetLoadPercentage()
		{
			controller.Timer.Restart();
			return controller.State.LoadingPercentage;
		}

		/// <summary>
		/// Запросить параметры к ERP-сценарию 
		/// </summary>
		public Ralvidor.CommonData.ERP.Test GetTestDescription()
		{
			controller.Timer.Restart();
			return controller.Test.GetTestDescription( controller.Params.SaveErpLog );
		}

		/// <summary>
		/// Only the upper bound is checked; a negative index would still throw from the list
		/// indexer.
		/// </summary>
		private bool IndexExist<T>( List<T> list, int index, out T result ) where T : class
		{
			result = null;
			if ( list.Count > index ) { result = list[ index ]; return true; }
			return false;
		}

		/// <summary>
		/// Установить значение задержки звука в данной сессии
		/// </summary>
		/// <param name="delay">время задержки</param>
		public void SetVisualDelay( int delay )
		{
			// The delay is ignored when a fixed delay is configured or when its magnitude is 1000
			// or more; for example 999 and -999 are accepted, 1000 is not.
			if ( controller.Params.UseFixedSoundDelay == false && Math.Abs( delay ) < 1000 )
			{
				controller.Params.SoundDelay = delay;
			}
		}

		/// <summary>
		/// Возможен только после загрузки окна 
		/// </summary>
		public void CheckError()
		{
			// Only the first recorded exception is rethrown, and the list is not cleared, so later
			// calls throw the same one again.
			if ( controller.ExceptionList.Count > 0 )
				throw controller.ExceptionList.First();
		}

		/// <summary>
		/// Запросить ответ для данного триала
		/// </summary>
		/// <param name="shownTrialsCount">порядковый индекс триала.</param>
		/// <returns>Ответ данного триала</returns>
		public Ralvidor.CommonData.ERP.Response GetTrialResponse( int shownTrialsCount )
		{
			// The first response whose labels contain the trial's label wins; the label is
			// narrowed to short, so labels outside the short range will not match.
			var res = controller.Test.Responses
				.FirstOrDefault( x => x.Label != null && x.Label.Contains( (short)GetTrialLabel( shownTrialsCount ) ) );

			if ( res != null )
			{
				return new COMERP.Response
				{
					Name = res.Name,
					AfterStimulus = (int)res.AfterStimulus,
					MinDuration = res.MinDuration,
					MaxDuration = res.MaxDuration,
					Key1 = res.Key1,
					Type1 = res.Type1,
					Key2 = res.Key2,
					Type2 = res.Type2,
					Label = res.Label
				};
			}
			return null;
		}

		/// <summary>
		/// Возвращает список фактических задержек выполнения команд.
		/// </summary>
		/// <returns>Список задержек</returns>
		public List<double> GetTrialDelays()
		{
			return controller.Window.debugSWstorage;
		}

		/// <summary>
		/// Запросить информацию для проведённого ERP-сценария 
		/// </summary>
		/// <returns> отчёт с информацией о задержках, точности таймера и процессах </returns>
		public ReportCollector GetReport()
		{
			// InReporting stays true for the whole collection and is reset in finally even when
			// collection fails.
			ErpModuleController.Instance.InReporting = true;
			try
			{
				ReportCollector result = ErpModuleController.Instance.reportCollector;

				result.DelayInfo = controller.DelayInfo.ToString();
				result.TimerAccuracyInfo = controller.TimerAccuracyInfo.ToString();
				result.EndProcessesInfo = ComputerInformation.GetProcessesInfo();
				// Monitor information is cleared after the report is filled, so a second report
				// has none.
				COMERP.ComputerInformation.ClearMonitorsInfo();

				return result;
			}
			catch ( Exception e )
			{
				ErpErrorManager.ProcessUnknownError( e.Message, e.StackTrace );
			}
			finally
			{
				ErpModuleController.Instance.InReporting = false;
			}
			// Reached only when collection threw; the client then receives null.
			return null;
		}

		public bool TestLoaded { get; private set; }

		string testPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "ERP" );

		/// <summary>
		/// Файлы, которые содержат ссылки на ресурсы теста.
		/// </summary>
		/// <param name="_parameters">Передаваемые параметры тестирования</param>
		/// <param name="fileNames">Ссылки на файлы ресурсов</param>
		/// <param name="data">Содержимое файлов ресурсов</param>
		public void UploadTest( ERPSessionParameters _parameters, string[] fileNames, byte[][] data )
		{
			if( !Directory.Exists( testPath ) )
				Directory.CreateDirectory( testPath );
			
			try
			{
				for( int a = 0; a < fileNames.Length; a++ )
				{
					// GetFullPath resolves ".." segments, so the containment check below sees the
					// real target path.
					string fullName = Path.GetFullPath( Path.Combine( testPath, fileNames[ a ] ) );
					if( !IsInsideFolder( testPath, fullName ) )
						throw new UnauthorizedAccessException( "Resource file name points outside the test folder: " + fileNames[ a ] );
					File.WriteAllBytes( fullName, data[ a ] );
				}

				// Parameters are stored only after every file is written; a failing file leaves
				// the previous parameters in place.
				controller.Params = _parameters;
				// Only the file name part is kept, so the test file is always looked up inside the
				// local ERP folder.
				controller.Params.FileName = Path.Combine( testPath, Path.GetFileName( controller.Params.FileName ) );
			}
			catch ( Exception e )
			{
				ErpErrorManager.ProcessUnknownError( e.Message, e.StackTrace );
			}
			finally
			{
				// Set in finally, so TestLoaded becomes true even when the upload failed.
				TestLoaded = true;
			}
		}

		private static bool IsInsideFolder( string folder, string fullPath )
		{
			// Appending the separator stops a sibling such as "ERP2" from matching the "ERP"
			// prefix.
			string root = Path.GetFullPath( folder ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;
			return fullPath.StartsWith( root, StringComparison.OrdinalIgnoreCase );
		}

		/// <summary>
		/// Удалить папку с файлами теста.
		/// </summary>
		public void DeleteTestFolder()
		{
			try 
			{
				// Any failure to delete, such as a file still open, is swallowed.
				if( Directory.Exists( testPath ) )
					Directory.Delete( testPath, true );
			}
			catch { }
		}

		/// <summary>
		/// Получает изменённый тест.
		/// </summary>
		/// <returns>Возвращает изменённый тест в строковом представлении или null, если тест не был модифицирован.</returns>
		public string GetAdaptedTest()
		{
			// RealTest stays null when the test was not modified, and the client gets null.
			if( controller.RealTest == null )
				return null;

			return XmlSerializerService.SerializeObject( controller.RealTest );
		}

		#endregion
	}
}
