using UnityEngine;

namespace VellaNo.Service.TexturePacker {
    /// <summary>
    /// One sprite of a sheet as its import settings store it: rect with a bottom-left origin,
    /// nine-slice border and name.
    /// </summary>
    class SpriteRect {
        public Rect m_Rect;
        public Vector4 m_Border;
        public string m_Name;
    }
}
