/*
 * Holds an adjustable pair of normalization bounds, Norm_From and Norm_To, for a gradient display;
 * both are persisted as attributes. SetNormalizationBounds supplies the permitted ranges, the
 * defaults and the step factor. ChangeNormalization scales both bounds by that factor or restores
 * the defaults. Validate then clamps the bounds into range and keeps Norm_To above Norm_From.
 */
namespace Ralvidor.CommonData
{
    using System.Xml.Serialization;

    // Регулировка нормализации в градиенте
    public class GradientScaleAdjust : AdjustParameter
    {
        [XmlAttribute(AttributeName = "FileName")]
        public string CompactFileName;

        // Норвижация верхней границы
        [XmlAttribute(AttributeName = "NormTo")]
        public float Norm_To = 100;

        // Нормализация нижней границы
        [XmlAttribute(AttributeName = "NormFrom")]
        public float Norm_From;

        // Верхняя граница по умолчанию
        [XmlIgnore]
        public float NormDefaultTo = 100;

        // нижняя граница по умолчанию
        [XmlIgnore]
        public float NormDefaultFrom;

        // Флаг наличия в настройках значений по умолчанию
        [XmlIgnore]
        public bool DefaultDetected;

        // Нижняя граница при окончательной нормализации
        [XmlIgnore]
        public float NormFromMin = 1;

        [XmlIgnore]
        public float NormFromMax;

        // Верхняя граница при окончательной нормализации
        [XmlIgnore]
        public float NormToMin = 10;

        [XmlIgnore]
        public float NormToMax = 1000;

        /// <summary>
        /// Step ratio used by ChangeNormalization; 1.2 turns 100 into 120 or about 83.3.
        /// </summary>
        [XmlIgnore]
        public float factor = DefaultFactor;

        [XmlIgnore]
        public const float DefaultFactor = 1.2f;

        [XmlIgnore]
        public GradientScale ActiveScale;

        public GradientScaleAdjust()
        {
        }

        /// <summary>
        /// Also sets the defaults that ChangeNormalization(0) restores. A factor of 0 is replaced
        /// by DefaultFactor, since multiplying by zero collapses both bounds and dividing by it
        /// sends them to infinity.
        /// </summary>
        public void SetNormalizationBounds(
            float NormDefaultFrom, float NormDefaultTo,
            float FromMin, float FromMax,
            float ToMin, float ToMax, float factor
        )
        {
            this.NormDefaultFrom = NormDefaultFrom;
            this.NormDefaultTo = NormDefaultTo;
            this.NormFromMin = FromMin;
            this.NormFromMax = FromMax;
            this.NormToMin = ToMin;
            this.NormToMax = ToMax;
            this.factor = factor;

            if(this.factor == 0)
            {
                this.factor = DefaultFactor;
            }
        }

        /// <summary>
        /// Same as the other overload, but keeps the current defaults.
        /// </summary>
        public void SetNormalizationBounds(float FromMin, float FromMax, float ToMin, float ToMax, float factor)
        {
            this.NormFromMin = FromMin;
            this.NormFromMax = FromMax;
            this.NormToMin = ToMin;
            this.NormToMax = ToMax;
            this.factor = factor;

            if(this.factor == 0)
            {
                this.factor = DefaultFactor;
            }
        }

        // Провести проверку регулируемых границ
        public void Validate()
        {
            // Minimum checks run before maximum checks, so when a minimum exceeds its maximum, the
            // maximum wins. If the bounds then meet or cross, Norm_To is raised to Norm_From + 1
            // while it is below NormToMax. Otherwise Norm_From is lowered to Norm_To - 1 if it is
            // above NormFromMin. For example, with NormFromMax 100 and NormToMax 1000, From 50 and
            // To 40 give To 51.
            if(this.Norm_From < this.NormFromMin)
            {
                this.Norm_From = this.NormFromMin;
            }

            if(this.Norm_To < this.NormToMin)
            {
                this.Norm_To = this.NormToMin;
            }

            if(this.Norm_From > this.NormFromMax)
            {
                this.Norm_From = this.NormFromMax;
            }

            if(this.Norm_To > this.NormToMax)
            {
                this.Norm_To = this.NormToMax;
            }

			// Обрушение 1
			if(this.Norm_To <= this.Norm_From)
			{
				if(this.Norm_To < this.NormToMax)
				{
					this.Norm_To = this.Norm_From + 1;
				}
				else
				{
					if(this.Norm_From > this.NormFromMin)
					{
						this.Norm_From = this.Norm_To - 1;
					}
				}
			}
        }

        // Провести регулировку нормализации по команде. Вернуть True, если границы нормализации изменились
        public bool ChangeNormalization(int Dir)
        {
            // A negative Dir multiplies both bounds by factor, a positive Dir divides them, and
            // zero restores the defaults. With factor 1.2, the range 10-100 becomes 12-120 or
            // about 8.33-83.33. Validate runs afterwards, so a step that only pushes the bounds
            // past their limits can end unchanged and return false.
            float OldFrom = this.Norm_From;
            float OldTo = this.Norm_To;

            if(Dir < 0)
            {
                this.Norm_To *= this.factor;
                this.Norm_From *= this.factor;
            }
            else if(Dir > 0)
            {
                this.Norm_To /= this.factor;
                this.Norm_From /= this.factor;
            }
            else if(Dir == 0)
            {
                // Запрошена установка по умолчанию
                this.Norm_From = this.NormDefaultFrom;
                this.Norm_To = this.NormDefaultTo;
            }
			
            this.Validate();

            return (OldFrom != Norm_From) || (OldTo != Norm_To);
        }

        public override object Clone()
        {
            // ActiveScale is assigned by reference, so the clone and the source share one
            // GradientScale.
            GradientScaleAdjust NewItem = base.Clone() as GradientScaleAdjust;
            NewItem.ActiveScale = this.ActiveScale;
            return NewItem;
        }

        public override string ToString()
        {
            return "NORM " + this.Norm_From.ToString() + "-" + this.Norm_To.ToString();
        }
    }
}
