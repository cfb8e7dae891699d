/*
 * Abstract base that gives derived objects empty, overridable PreSerialize and PostSerialize
 * hooks.
 */
using System.Xml.Serialization;
using System.Windows.Forms;
using Ralvidor.Essentials;



namespace Ralvidor.CommonData
{
    public abstract class RootObject
    {
        protected RootObject() { }

        public virtual void PreSerialize() {}
        public virtual void PostSerialize(){}
    }
}
