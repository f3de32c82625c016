using Microsoft.Research.Kinect.Nui;
using Microsoft.Xna.Framework;
using Xunit;

namespace KinectPongGame.Tests {
    public class SkeletonBoneDataTests {

        //slot j holds the joint with ID 19-j, at a position of its own
        static SkeletonBoneData ReversedSkeleton() {
            SkeletonBoneData bones = new SkeletonBoneData();
            bones.Init();
            for (int j = 0; j < 20; j++) {
                bones.SetID(j, (JointID)(19 - j));
                bones.SetPos(j, new Vector3(j, 2 * j, 3 + j % 3));
            }
            return bones;
        }

        [Fact]
        public void GetJointByIDFindsTheSlot() {
            SkeletonBoneData bones = ReversedSkeleton();
            for (int id = 0; id < 20; id++)
                Assert.Equal(19 - id, bones.GetJointByID((JointID)id));

            //a duplicate ID gives the lowest slot; the ID it replaced is absent
            bones.SetID(2, JointID.Head);
            Assert.Equal(2, bones.GetJointByID(JointID.Head));
            Assert.Equal(-1, bones.GetJointByID(JointID.KneeRight));
        }

        [Fact]
        public void ConnectBonesOffsetsEachBone() {
            SkeletonBoneData bones = ReversedSkeleton();
            bones.ConnectBones();

            Assert.Equal(26, bones.combinedTriangleListIndices[3 * 36 + 2]);
            for (int i = 0; i < 19; i++) {
                for (int j = 0; j < 8; j++)
                    Assert.Equal(bones.boneArray[i].vertexList[j], bones.combinedVertexList[i * 8 + j]);
                for (int j = 0; j < 36; j++)
                    Assert.Equal(bones.boneArray[i].triangleListIndices[j] + i * 8, bones.combinedTriangleListIndices[i * 36 + j]);
            }
        }
    }
}
