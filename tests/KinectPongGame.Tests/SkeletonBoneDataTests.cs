/*
 * checks SkeletonBoneData on a skeleton whose slots hold their joint IDs in reverse, so a lookup
 * by ID and a lookup by slot give different joints. The tests cover finding a slot by ID, how
 * ConnectBones merges each bone's vertices and indices into the combined lists, velocity as the
 * change between two SetPos calls, and where each bone's corners are placed.
 */
using System;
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
                // each slot gets a position of its own; for example, slot 0 holds FootRight at
                // (0,0,3) and slot 19 holds HipCenter at (19,38,4).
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

            // bone 3's indices are shifted by 3*8 = 24, so 26 is its local index 2.
            Assert.Equal(26, bones.combinedTriangleListIndices[3 * 36 + 2]);
            // each bone adds 8 vertices and 36 indices, copied in order, with each index raised by
            // 8 for every bone before it.
            for (int i = 0; i < 19; i++) {
                for (int j = 0; j < 8; j++)
                    Assert.Equal(bones.boneArray[i].vertexList[j], bones.combinedVertexList[i * 8 + j]);
                for (int j = 0; j < 36; j++)
                    Assert.Equal(bones.boneArray[i].triangleListIndices[j] + i * 8, bones.combinedTriangleListIndices[i * 36 + j]);
            }
        }

        [Fact]
        public void VelocityIsTheChangeOfPosition() {
            SkeletonBoneData bones = ReversedSkeleton();
            // the slots are reversed, so they are found by ID.
            int center = bones.GetJointByID(JointID.ShoulderCenter);
            int right = bones.GetJointByID(JointID.ShoulderRight);
            bones.SetPos(center, bones.jointArray[center].jointPos + new Vector3(-2, 1, 0));
            bones.SetPos(right, bones.jointArray[right].jointPos + new Vector3(0, -3, 0.5f));
            bones.ConnectBones();

            Assert.Equal(new Vector3(-2, 1, 0), bones.jointArray[center].jointVelocity);
            // the expected value is the sum of its two joints' changes: (-2,1,0) + (0,-3,0.5).
            Assert.Equal(new Vector3(-2, -2, 0.5f), bones.boneArray[3].boneVelocity); //right collar
        }

        [Fact]
        public void BoneCornersAreTurnedToTheBone() {
            SkeletonBoneData bones = ReversedSkeleton();
            bones.SetPos(bones.GetJointByID(JointID.ShoulderCenter), new Vector3(0, 10, 40));
            bones.SetPos(bones.GetJointByID(JointID.ShoulderRight), new Vector3(4, 10, 40));
            bones.SetPos(bones.GetJointByID(JointID.ElbowRight), new Vector3(8, 14, 40));
            // the collar runs along x from (0,10,40) to (4,10,40); the upper arm rises at 45
            // degrees to (8,14,40).
            bones.ConnectBones();

            //the right collar lies along x: its corners are not all at one height
            Assert.Contains(bones.boneArray[3].vertexList, v => Math.Abs(v.Position.Y - 10) > 0.5f);

            //corners of the collar and the 45-degree upper arm sit 1 unit from their joint, square to the bone
            foreach (int i in new[] { 3, 4 }) {
                SkeletonBoneData.BoneStruct bone = bones.boneArray[i];
                Vector3 p1 = bones.jointArray[bone.endPoint1].jointPos, p2 = bones.jointArray[bone.endPoint2].jointPos;
                Vector3 direction = Vector3.Normalize(p2 - p1);
                for (int k = 0; k < 8; k++) {
                    // the first four corners belong to endPoint1 and the last four to endPoint2.
                    Vector3 offset = bone.vertexList[k].Position - (k < 4 ? p1 : p2);
                    Assert.Equal(1f, offset.Length(), 3);
                    Assert.Equal(0f, Vector3.Dot(offset, direction), 3);
                }
            }
        }
    }
}
