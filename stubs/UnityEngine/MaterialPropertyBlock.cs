// Stands in for Unity's UnityEngine.MaterialPropertyBlock: shader property values by id, readable back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;

        public void SetVectorArray(int nameID, Vector4[] values) => this.values[nameID] = (Vector4[])values.Clone();

        public void SetFloat(int nameID, float value) => values[nameID] = value;

        public void SetColor(int nameID, Color value) => values[nameID] = value;

        public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out object v) ? (Vector4)v : default(Vector4);

        public Vector4[] GetVectorArray(int nameID) => values.TryGetValue(nameID, out object v) ? (Vector4[])v : null;
    }
}
