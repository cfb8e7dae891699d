/*
 * Pairs a byte setting's read value with its target value. Coincide compares the two, and ToString
 * reports both, marking referent entries and any mismatch.
 */
namespace Ralvidor.Hardware {
    internal class GainWrench {
        public byte ExistingValue;
        public byte RequiredValue;
        public bool IsReferent;

        public bool Coincide {
            get {
                return ExistingValue == RequiredValue;
            }
        }

        public GainWrench(byte ExistingValue) {
            this.ExistingValue = ExistingValue;
            // The target starts equal to the read value, so Coincide stays true until
            // RequiredValue is changed.
            RequiredValue = ExistingValue;
            IsReferent = false;
        }

        public override string ToString() {
            if (IsReferent) {
                return string.Format("EX={0} REQ={1} REFERENT!!! {2}",
                    ExistingValue, RequiredValue, Coincide ? "ok" : " MUST CHANGE!!!");
            }
            else {
                return string.Format("EX={0} REQ={1} {2}",
                    ExistingValue, RequiredValue, Coincide ? "ok" : " MUST CHANGE!!!");
            }
        }
    }
}
