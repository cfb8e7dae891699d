/*
 * Holds two square component matrices, W and A, stored flat in row-major order, together with a
 * per-channel index map and a per-component state array, and turns them into one mixing matrix for
 * a chosen filter mode. Validate must run first. It counts the non-negative entries of MatrixIndex
 * as the component count N and checks that A and W hold N×N values. It then computes each
 * component's energy from the columns of A and, if the energies are not already non-increasing,
 * reorders the rows of W and the columns of A so the strongest component comes first.
 * GetOriginalMatrix then combines either the energies or the component states with A and W through
 * MatrixRack. In XML the matrices go through the nested wrapper class, because the float arrays
 * themselves are private.
 */
using Ralvidor.CommonData.XmlSerialization;
using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    [Serializable]
    public class SpacialFilter : ICloneable
    {
        private bool enabled;

        [XmlAttribute(AttributeName = "Enabled")]
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
            }
        }

        /// <summary>
        /// One state value per component, written as the State attribute; Validate resets it to all
        /// 1s whenever it is null or its length differs from the component count, and
        /// GetComponentFilterMatrix compares each entry with 1 or 0 to choose between A's column
        /// and a unit column.
        /// </summary>
        [XmlAttribute(AttributeName = "State")]
        public int[] _externalComponentEnabled;

        /// <summary>
        /// Writes State into every slot; the array must already exist, so on a freshly built
        /// instance Validate has to run first.
        /// </summary>
        public void SetComponentsState(int State)
        {
            for (int i = 0; i < this._externalComponentEnabled.Length; i++)
            {
                this._externalComponentEnabled[i] = State;
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored here, while GetComponentState answers them with -1.
        /// </summary>
        public void SetComponentState(int Index, int State)
        {
            if (Index >= 0 && Index < this._externalComponentEnabled.Length)
            {
                this._externalComponentEnabled[Index] = State;
            }
        }

        public int GetComponentState(int Index)
        {
            if (Index >= 0 && Index < this._externalComponentEnabled.Length)
            {
                return this._externalComponentEnabled[Index];
            }

            return -1;
        }

        /// <summary>
        /// One entry per input channel; Validate counts entries of zero or more as components and
        /// requires the length to equal the channel count, so [0, -1, 2] yields two components.
        /// </summary>
        [XmlAttribute(AttributeName = "MatrixIndex")]
        public int[] MatrixIndex
        {
            get
            {
                return this.matrixIndex;
            }
            set
            {
                this.matrixIndex = value;
            }
        }

        [XmlIgnore]
        private int[] matrixIndex;
        /// <summary>
        /// Component count N, the side of the square A and W matrices; only Validate sets it and it
        /// is not serialized, so it is zero on a fresh or deserialized instance until Validate
        /// runs.
        /// </summary>
        [XmlIgnore]
        public int ValidComponentCount { get; set; }
        [XmlIgnore]
        private int TotalComponentCount { get; set; }

        /// <summary>
        /// The W matrix travels in XML through this wrapper; the getter returns null when there is
        /// no data, and the setter keeps the wrapper's own array rather than a copy.
        /// </summary>
        [XmlElement(ElementName = "W")]
        public MatrixSerialzer Wserializer
        {
            get
            {
                if (this.Wdata == null)
                    return null;
                else
                    return new MatrixSerialzer(this.Wdata);
            }
            set
            {
                if (value != null)
                    this.Wdata = value.m;
                else
                    this.Wdata = null;
            }
        }

        /// <summary>
        /// Same wrapper scheme as Wserializer, applied to the A matrix.
        /// </summary>
        [XmlElement(ElementName = "A")]
        public MatrixSerialzer Aserializer
        {
            get
            {
                if (this.Adata == null)
                    return null;
                else
                    return new MatrixSerialzer(this.Adata);
            }
            set
            {
                if (value != null)
                    this.Adata = value.m;
                else
                    this.Adata = null;
            }
        }

        /// <summary>
        /// N×N values in row-major order, index row*N+column; after Shuffle, row i belongs to the
        /// i-th strongest component.
        /// </summary>
        [XmlIgnore]
        private float[] Wdata;

        /// <summary>
        /// N×N values in row-major order; column k belongs to component k, the norm of that column
        /// is the component's energy, and Shuffle permutes these columns together with the rows of
        /// W.
        /// </summary>
        [XmlIgnore]
        private float[] Adata;

        /// <summary>
        /// Scale applied to every energy before it forms the diagonal in Components mode; with the
        /// default 0.5, energies [5, 1] become [2.5, 0.5].
        /// </summary>
        [XmlAttribute(AttributeName = "EnergyCorr")]
        public float EnergyCorrection = 0.5f;

        /// <summary>
        /// Returns column Index of A, that is A[i*N+Index] for each row i; the bound check uses the
        /// state array, which Validate sizes to N, so Validate must have run.
        /// </summary>
        public float[] GetComponentWeights(int Index)
        {
            if (Index >= 0 && Index < this._externalComponentEnabled.Length)
            {
                int separateIndex = Index;
                int totalCnt = this.ValidComponentCount;
                float[] weights = new float[totalCnt];
                for (int i = 0; i < totalCnt; i++)
                {
                    weights[i] = this.Adata[i * this.ValidComponentCount + separateIndex];
                }
                return weights;
            }
            return null;
        }

        /// <summary>
        /// Returns 0 both before Validate has computed energies and for an out-of-range index.
        /// </summary>
        public float GetEnergy(int Index)
        {
            if (this.Energy == null)
                return 0;
            else if (Index >= 0 && Index < this.Energy.Length)
                return this.Energy[Index];
            return 0;
        }

        /// <summary>
        /// Per-component energies, rebuilt by each Validate and left in descending order after
        /// Shuffle.
        /// </summary>
        [XmlIgnore]
        private float[] Energy;

        /// <summary>
        /// The energy of component k is the Euclidean norm of column k of A: for N=2 and
        /// A=[3,1,4,0], column 0 is (3,4), giving 5, and column 1 is (1,0), giving 1. Returns true
        /// when the energies are already non-increasing so Validate can skip Shuffle; [5,1] passes
        /// and [1,5] fails at the first pair.
        /// </summary>
        private bool UpdateEnergies()
        {
            this.Energy = new float[this.ValidComponentCount];
            for (int row = 0; row < this.ValidComponentCount; row++)
            {
                Energy[row] = 0;
                for (int col = 0; col < this.ValidComponentCount; col++)
                {
                    Energy[row] += Adata[col * this.ValidComponentCount + row] * Adata[col * this.ValidComponentCount + row];
                }
                this.Energy[row] = (float)Math.Sqrt(this.Energy[row]);
            }
            bool alreadySorted = true;
            for (int col = 0; col < this.Energy.Length - 1; col++)
            {
                if (this.Energy[col] < this.Energy[col + 1])
                {
                    alreadySorted = false;
                    break;
                }
            }
            return alreadySorted;
        }

        /// <summary>
        /// Wraps a flat float array so it serializes as one element with a Values attribute;
        /// XmlSerializer needs the parameterless constructor to rebuild it.
        /// </summary>
        public class MatrixSerialzer
        {
            [XmlAttribute(AttributeName = "Values")]
            public float[] m;

            public MatrixSerialzer(float[] m)
            {
                this.m = m;
            }

            public MatrixSerialzer() { }
        }

        /// <summary>
        /// Used by XmlSerializer; every array stays null until deserialization fills it, and
        /// Validate must still run before the matrices are used.
        /// </summary>
        public SpacialFilter()
        {

        }

        /// <summary>
        /// Both arrays are walked by the length of adata, so wdata must be at least that long;
        /// Dummy is not stored.
        /// </summary>
        public SpacialFilter(int[] MatrixIndex, double[] wdata, double[] adata, bool Enabled, bool Dummy)
        {
            float[] realAdata = new float[adata.Length];
            float[] realWdata = new float[wdata.Length];
            for (int i = 0; i < adata.Length; i++)
            {
                realAdata[i] = (float)adata[i];
                realWdata[i] = (float)wdata[i];
            }
            this.Create(MatrixIndex, realWdata, realAdata, Enabled);
        }

        public SpacialFilter(int[] MatrixIndex, float[] wdata, float[] adata, bool Enabled, bool Dummy)
        {
            this.Create(MatrixIndex, wdata, adata, Enabled);
        }

        /// <summary>
        /// Stores the arrays by reference without checking them; sizes and the component count are
        /// checked only later, by Validate.
        /// </summary>
        private void Create(int[] MatrixIndex, float[] wdata, float[] adata, bool Enabled)
        {
            this.MatrixIndex = MatrixIndex;
            this.Wdata = wdata;
            this.Adata = adata;
            this.Enabled = Enabled;
        }

        private static void Swap<T>(ref T a, ref T b)
        {
            T c = a;
            a = b;
            b = c;
        }

        /// <summary>
        /// Clears the counts and the energies first, so nothing from an earlier call survives.
        /// Example: MatrixIndex [0, -1, 2] with TotalChannelCount 3 gives N=2, so A and W must each
        /// hold exactly 4 values.
        /// </summary>
        public bool Validate(int TotalChannelCount)
        {
            this.TotalComponentCount = 0;
            this.ValidComponentCount = 0;
            this.Energy = null;
            if (this.matrixIndex == null)
                return false;
            this.TotalComponentCount = this.matrixIndex.Length;
            if (this.TotalComponentCount != TotalChannelCount)
                return false;
            for (int i = 0; i < this.matrixIndex.Length; i++)
            {
                if (this.matrixIndex[i] >= 0)
                    this.ValidComponentCount++;
            }
            if (this.ValidComponentCount == 0)
                return false;

            // The state array is rebuilt to all 1s here, before the matrix checks, so it is
            // resized even when validation fails further down.
            if (this._externalComponentEnabled == null || this._externalComponentEnabled.Length != this.ValidComponentCount)
            {
                this._externalComponentEnabled = new int[this.ValidComponentCount];
                for (int i = 0; i < this._externalComponentEnabled.Length; i++)
                {
                    this._externalComponentEnabled[i] = 1;
                }
            }

            if (this.Adata != null)
            {
                if (this.Adata.Length != this.ValidComponentCount * this.ValidComponentCount)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            if (this.Wdata != null)
            {
                if (this.Wdata.Length != this.ValidComponentCount * this.ValidComponentCount)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // A false result means the energies are out of order; Shuffle then sorts them and
            // realigns W and A so component 0 is the strongest.
            bool isUpdated = this.UpdateEnergies();
            if (!isUpdated)
            {
                this.Shuffle();
            }
            return true;
        }

        /// <summary>
        /// Sorts the energies in descending order by pairwise exchange and carries the original
        /// indices in sortingPlan; energies [1, 5] are swapped to [5, 1] with plan [1, 0]. Row i of
        /// the new W is row plan[i] of the old W, and column i of the new A is column plan[i] of
        /// the old A, so each component's W row, A column and energy stay matched. Fresh arrays
        /// replace the old ones instead of being overwritten.
        /// </summary>
        private void Shuffle()
        {
            int[] sortingPlan = new int[this.Energy.Length];
            for (int i = 0; i < this.Energy.Length; i++)
            {
                sortingPlan[i] = i;
            }
            for (int i = 0; i < this.Energy.Length; i++)
            {
                for (int j = i + 1; j < this.Energy.Length; j++)
                {
                    if (Energy[i] < Energy[j])
                    {
                        SpacialFilter.Swap(ref this.Energy[i], ref this.Energy[j]);
                        SpacialFilter.Swap(ref sortingPlan[i], ref sortingPlan[j]);
                    }
                }
            }

            float[] newWdata = new float[this.Wdata.Length];
            float[] newAdata = new float[this.Adata.Length];
            for (int i = 0; i < this.ValidComponentCount; i++)
            {
                int sourceIndex = sortingPlan[i];
                for (int j = 0; j < this.ValidComponentCount; j++)
                {
                    newWdata[i * this.ValidComponentCount + j] = this.Wdata[sourceIndex * this.ValidComponentCount + j];
                    newAdata[j * this.ValidComponentCount + i] = this.Adata[j * this.ValidComponentCount + sourceIndex];
                }
            }
            this.Wdata = newWdata;
            this.Adata = newAdata;
        }

        /// <summary>
        /// Returns null when Validate has found no components or when the mode is None or unlisted;
        /// otherwise returns the flat N×N data array produced by MatrixRack.
        /// </summary>
        public float[] GetOriginalMatrix(SpacialFilterMode mode)
        {
            if (this.ValidComponentCount == 0)
            {
                return null;
            }
            switch (mode)
            {
                case SpacialFilterMode.None:
                    return null;
                case SpacialFilterMode.Components:
                    return this.GetComponentExtractionMatrix(this.EnergyCorrection);
                case SpacialFilterMode.ExcludeTaggedComponents:
                    return this.GetComponentFilterMatrix(false);
                case SpacialFilterMode.ExcludeUntaggedComponents:
                    return this.GetComponentFilterMatrix(true);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Scales each energy by EnergyCorrection, passes the scaled values to
        /// MatrixRack.Diagonalize, and applies MatrixRack's * operator with that result on the left
        /// and W on the right.
        /// </summary>
        private float[] GetComponentExtractionMatrix(double EnergyCorrection)
        {
            var MXdata = new MatrixRack<float, GenericOperations_Float>(this.ValidComponentCount, this.ValidComponentCount, Wdata);
            var resEnergy = new float[Energy.Length];
            for (int i = 0; i < resEnergy.Length; i++)
                resEnergy[i] = (float)(Energy[i] * EnergyCorrection);
            var MadataC = MatrixRack<float, GenericOperations_Float>.Diagonalize(resEnergy);
            return (MadataC * MXdata).data;
        }

        /// <summary>
        /// Builds the left-hand matrix column by column: a component whose state equals 1 (or 0
        /// when Inverted) takes its column from A, and any other component gets a single 1 at its
        /// own diagonal position. With N=2, states [1, 0] and Inverted false, column 0 is A's
        /// column 0 and column 1 holds 1 at row 1. The result comes from MatrixRack's * operator
        /// with W on the right.
        /// </summary>
        private float[] GetComponentFilterMatrix(bool Inverted)
        {
            var MXdata = new MatrixRack<float, GenericOperations_Float>(this.ValidComponentCount, this.ValidComponentCount, Wdata);
            int filterEnabled = 1;
            if (Inverted)
            {
                filterEnabled = 0;
            }
            var MadataC = new MatrixRack<float, GenericOperations_Float>(this.ValidComponentCount, ValidComponentCount);
            for (int i = 0; i < this.ValidComponentCount; i++)
            {
                int separateIndex = i;
                // Only an exact match copies A's column, so state values other than 0 and 1 get
                // the unit column in both modes.
                if (this._externalComponentEnabled[i] == filterEnabled)
                {
                    for (int j = 0; j < this.ValidComponentCount; j++)
                    {
                        MadataC.data[j * this.ValidComponentCount + separateIndex] = this.Adata[j * this.ValidComponentCount + separateIndex];
                    }
                }
                else
                {
                    MadataC.data[i * this.ValidComponentCount + separateIndex] = 1;
                }
            }
            return (MadataC * MXdata).data;
        }

        /// <summary>
        /// Builds a filter with random channel map entries and random W and A values; the matrices
        /// are sized by the count of entries set from GetRandom(4) + 1, and the filter is returned
        /// without being validated.
        /// </summary>
        public static SpacialFilter GenerateTestSpacialFilter(int InputChannelCount)
        {
            int unusedTotal = 0;
            int[] array = new int[InputChannelCount];
            for (int i = 0; i < array.Length; i++)
            {
                if (CommonProc.GetRandom(20) == 2000)
                    array[i] = 0;
                else
                {
                    unusedTotal++;
                    array[i] = CommonProc.GetRandom(4) + 1;
                }
            }

            float[] newWdata = new float[unusedTotal * unusedTotal];
            float[] newAdata = new float[unusedTotal * unusedTotal];

            for (int i = 0; i < unusedTotal * unusedTotal; i++)
            {
                newWdata[i] = CommonProc.GetRandom(-0.5f, 0.5f);
                newAdata[i] = CommonProc.GetRandom(-0.5f, 0.5f);
            }

            return new SpacialFilter(array, newWdata, newAdata, true, true);
        }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies every field; the index and state arrays are then cloned so the
        /// copy can change them on its own, while A, W and the energies stay shared by reference.
        /// Validate assigns a fresh energy array and Shuffle assigns fresh A and W arrays, so
        /// revalidating one copy leaves the other's matrices as they were.
        /// </summary>
        public object Clone()
        {
            SpacialFilter res = this.MemberwiseClone() as SpacialFilter;
            if (this.matrixIndex != null)
                res.matrixIndex = this.matrixIndex.Clone() as int[];
            else
                res.matrixIndex = null;

            if (this._externalComponentEnabled != null)
                res._externalComponentEnabled = this._externalComponentEnabled.Clone() as int[];
            else
                res._externalComponentEnabled = null;

            if (this.Adata != null)
                res.Adata = this.Adata;
            else
                res.Adata = null;
            if (this.Wdata != null)
                res.Wdata = this.Wdata;
            else
                res.Wdata = null;
            if (this.Energy != null)
                res.Energy = this.Energy;
            else
                res.Energy = null;

            return res;
        }

        #endregion
    }
}
