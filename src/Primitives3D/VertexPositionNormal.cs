#region File Description
//-----------------------------------------------------------------------------
// VertexPositionNormal.cs
//-----------------------------------------------------------------------------
#endregion

using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Primitives3D
{
    /// <summary>
    /// Custom vertex structure holding a position and a normal.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionNormal : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;

        /// <summary>
        /// The Normal element starts at byte offset sizeof(float) * 3 = 12, right after the three
        /// floats of Position, so a vertex is 24 bytes; the Sequential layout keeps Position first,
        /// and reordering the fields would break these offsets.
        /// </summary>
        public readonly static VertexDeclaration VertexDeclaration = new
            VertexDeclaration(new VertexElement[]{
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
            });

        public VertexPositionNormal(Vector3 position, Vector3 normal)
        {
            this.Position = position;
            this.Normal = normal;
        }

        /// <summary>
        /// Implements IVertexType explicitly and returns the one shared static declaration, so
        /// graphics calls can read the layout from any instance.
        /// </summary>
        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
