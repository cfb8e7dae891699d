namespace Ralvidor.ERP
{
	using System;

	/// <summary>
	/// Класс предназначен для организации процесса рисования служебной области.
	/// <para>
	/// При начале нового триала объект ожидает первый видеостимул и по нему выставляет флаг рисования служебной области.
	/// </para>
	/// <para>Если задан draw_service_with_every_visual_stimulus - флаг выставляется с каждым видеостимулом.</para>
	/// </summary>
	public sealed class ServiceAreaScheduler : IServiceAreaScheduler
	{
		/// <summary>
		/// When true, every visual stimulus turns the drawing flag on, not only the first one in a
		/// trial.
		/// </summary>
		private bool draw_service_with_every_visual_stimulus = false;

		/// <summary>
		/// длительность рисования служебной области
		/// </summary>
		private TimeSpan drawingServiceAreaDuration = TimeSpan.Zero;
		// флаг, необходимости рисования служебной области. выставляется при новом видеостимуле
		private bool drawServiceArea = false;
		// время начала рисования вспомогательной области
		private TimeSpan drawServiceAreaStartTime = TimeSpan.Zero;
		// если выставлен - время начала рисования уже зафиксировано
		private bool isAlreadyDrawServiceArea = false;
		/// <summary>
		/// Set by NewTrial and cleared by the first visual stimulus that follows it.
		/// </summary>
		private bool waitForNewStimulus = false;

		/// <summary>
		/// Коструктор
		/// </summary>
		/// <param name="draw_service_with_every_visual_stimulus">рисовать служебную область с каждым видеостимулом</param>
		/// <param name="drawingServiceAreaDuration">длительность рисования служебной области</param>
		public ServiceAreaScheduler( bool draw_service_with_every_visual_stimulus, TimeSpan drawingServiceAreaDuration )
		{
			this.draw_service_with_every_visual_stimulus = draw_service_with_every_visual_stimulus;
			this.drawingServiceAreaDuration = drawingServiceAreaDuration;
		}

		/// <summary>
		/// Рисовать область или нет?
		/// </summary>
		/// <returns>true - рисовать, false - не надо</returns>
		public bool MustDrawServiceAreaOrNot()
		{
			// Read without the lock; UpdateFlagsControlingServiceAreaDrawing clears the flag once
			// the drawing duration has passed.
			return drawServiceArea;
		}

		private object sync = new object();

		/// <summary>
		/// Новый триал
		/// </summary>
		/// <param name="trial">обрабатываемый триал</param>
		public void NewTrial( Data.Trial trial )
		{
			lock ( sync )
			{
				waitForNewStimulus = true;
			}
		}

		/// <summary>
		/// Новый видеостимул
		/// </summary>
		public void NewVisualStimulus()
		{
			lock ( sync )
			{
				// Each stimulus that sets the flag also clears isAlreadyDrawServiceArea, so the
				// start time is taken again on the next update.
				if ( waitForNewStimulus || draw_service_with_every_visual_stimulus )
				{
					waitForNewStimulus = false;
					drawServiceArea = true;
					isAlreadyDrawServiceArea = false;
				}
			}
		}

		/// <summary>
		/// Обновление значений флагов, регулирующих прорисовку служебной области
		/// </summary>
		/// <param name="gameTime">текущее игровое время</param>
		public void UpdateFlagsControlingServiceAreaDrawing( Microsoft.Xna.Framework.GameTime gameTime )
		{
			lock(sync)
			{
				if( drawServiceArea == false ) return;

				// The start time is recorded only on the first update after a stimulus; later
				// updates keep it.
				if ( isAlreadyDrawServiceArea == false )
				{
					isAlreadyDrawServiceArea = true;
					drawServiceAreaStartTime = gameTime.TotalGameTime;
				}
				else if ( gameTime.TotalGameTime - drawServiceAreaStartTime > drawingServiceAreaDuration )
				{
					drawServiceArea = false;
				}
			}
		}
	}
}
