// Stands in for Unity's UnityEngine.Material: holds shader property values by id (set and read like a MaterialPropertyBlock).
namespace UnityEngine
{
    public class Material : Object
    {
        private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();

        public void SetVector(int nameID, Vector4 value) => properties.SetVector(nameID, value);

        public void SetVectorArray(int nameID, Vector4[] values) => properties.SetVectorArray(nameID, values);

        public void SetFloat(int nameID, float value) => properties.SetFloat(nameID, value);

        public void SetColor(int nameID, Color value) => properties.SetColor(nameID, value);

        public Vector4 GetVector(int nameID) => properties.GetVector(nameID);

        public Vector4[] GetVectorArray(int nameID) => properties.GetVectorArray(nameID);
    }
}
