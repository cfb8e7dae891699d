/*
 * Pairs a UID with an integer index in a small mutable value type that the constructor fills.
 */
using System;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    public struct UIDArrange
    {
        public UID uid;
        public int Index;

        public UIDArrange(UID uid, int Index)
        {
            this.uid = uid;
            this.Index = Index;
        }

}
}
