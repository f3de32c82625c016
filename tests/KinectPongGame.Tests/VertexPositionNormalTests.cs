/*
 * checks that VertexPositionNormal's declaration matches the struct's marshalled layout: the
 * stride must equal its size, and the first two elements must sit at the Position and Normal
 * offsets.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using Xunit;

namespace KinectPongGame.Tests {
    public class VertexPositionNormalTests {
        //the declaration must match the struct's real layout
        [Fact]
        public void DeclarationMatchesLayout() {
            VertexDeclaration declaration = VertexPositionNormal.VertexDeclaration;
            VertexElement[] elements = declaration.GetVertexElements();

            // a wrong stride would make each vertex be read from the wrong bytes.
            Assert.Equal(Marshal.SizeOf<VertexPositionNormal>(), declaration.VertexStride);
            Assert.Equal((int)Marshal.OffsetOf<VertexPositionNormal>("Position"), elements[0].Offset);
            Assert.Equal((int)Marshal.OffsetOf<VertexPositionNormal>("Normal"), elements[1].Offset);
        }
    }
}
