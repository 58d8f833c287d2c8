// A plain stand-in for Unity's LayerMask: a bit mask of layers that converts to and from int.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private int mask;

        public int value
        {
            get => mask;
            set => mask = value;
        }

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask layerMask = new LayerMask();
            layerMask.mask = intVal;
            return layerMask;
        }
    }
}
