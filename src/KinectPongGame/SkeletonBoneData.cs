using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Research.Kinect.Nui;

namespace KinectPongGame {
    //stores custom skeleton & bone structures.
    class SkeletonBoneData {

        /// <summary>
        /// One tracked joint; oldJointPos keeps the position from the previous SetPos call for the
        /// same slot.
        /// </summary>
        public struct JointStruct {
            public Vector3 jointPos;
            public JointID jointID;
            public Vector3 jointVelocity;
            public Vector3 oldJointPos;
        }

        /// <summary>
        /// endPoint1 and endPoint2 are indices into jointArray, not JointID values, and are -1 when
        /// GetJointByID finds no joint with that ID.
        /// </summary>
        public struct BoneStruct {
            public string boneID;
            public int endPoint1;
            public int endPoint2;
            public Vector3 boneVelocity;
            public VertexPositionColor[] vertexList; //array vertex
            public short[] triangleListIndices; //array that will hold indices of triangles in vertex array
        }

        /// <summary>
        /// Slots are filled by the caller's index j, in any order, so a joint is found by ID
        /// through GetJointByID rather than by its JointID number.
        /// </summary>
        public JointStruct[] jointArray = new JointStruct[20]; //20 joints all together in array of joints
        public BoneStruct[] boneArray = new BoneStruct[20]; //20 bones in array

        private BasicEffect basicEffect; //basic effect - object of basic effect

        //combining all our bones into one big mesh
        public VertexPositionColor[] combinedVertexList;
        public short[] combinedTriangleListIndices;

        public void Init() {
            //looping through all bones in array
            for (int i = 0; i < boneArray.Length; i++) {
                // This is the text "null", not a null reference. ConnectBones overwrites it only
                // for slots 0 to 18, so slot 19 keeps it.
                boneArray[i].boneID = "null";
            }
        }

        /// <summary>
        /// j must be 0 to 19. The previous position is saved before it is overwritten, so on the
        /// first call for a slot the old position is the zero vector.
        /// </summary>
        public void SetPos(int j, Vector3 pos) {
            jointArray[j].oldJointPos = jointArray[j].jointPos;
            jointArray[j].jointPos = pos;
            //calculating velocity vector: the change of position
            jointArray[j].jointVelocity = Vector3.Subtract(jointArray[j].jointPos, jointArray[j].oldJointPos);
        }

        public void SetID(int j, JointID id) {
            jointArray[j].jointID = id;
        }

        //getting joint by ID
        public int GetJointByID(JointID id) {
            // The first match wins, so with duplicate IDs the lowest slot is returned. Slots never
            // given an ID hold the enum's zero value and can match a search for it.
            for (int j = 0; j < jointArray.Length; j++) {
                if (jointArray[j].jointID == id)
                    return j;
            }
            return -1;
        }

        //setting end points
        public void ConnectBones() {

            // 160 = 20 bones × 8 vertices and 720 = 20 × 36 indices. Both arrays are rebuilt on
            // every call, so they must be sized from the full boneArray length.
            combinedVertexList = new VertexPositionColor[160];
            combinedTriangleListIndices = new short[720];

            //filling the bone array

            //neck
            boneArray[0].boneID = "neck";
            //id_head is 3. id_head is the end point1 for the neck bone
            boneArray[0].endPoint1 = GetJointByID(JointID.Head);
            //id_shoulder_center is 2. endpoint2 for the neck bone
            boneArray[0].endPoint2 = GetJointByID(JointID.ShoulderCenter);
            //calculating bone velocity
            boneArray[0].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.Head)].jointVelocity, jointArray[GetJointByID(JointID.ShoulderCenter)].jointVelocity);

            //upper back
            boneArray[1].boneID = "upperBack";
            //id_shoulder_center is 2. end point1 for the upper back bone
            boneArray[1].endPoint1 = GetJointByID(JointID.ShoulderCenter);
            //id_spine is 1. end point2 for the upper back bone
            boneArray[1].endPoint2 = GetJointByID(JointID.Spine);
            boneArray[1].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.ShoulderCenter)].jointVelocity, jointArray[GetJointByID(JointID.Spine)].jointVelocity);

            //lower back
            boneArray[2].boneID = "lowerBack";
            //id_spine is 1. end point1 for the lower back bone
            boneArray[2].endPoint1 = GetJointByID(JointID.Spine);
            //id_hip_center is 0. end point2 for the lower back bone
            boneArray[2].endPoint2 = GetJointByID(JointID.HipCenter);
            boneArray[2].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.Spine)].jointVelocity, jointArray[GetJointByID(JointID.HipCenter)].jointVelocity);

            //right collar
            boneArray[3].boneID = "rightCollar";
            //id_shoulder_center is 2. end point1 for the right collar bone
            boneArray[3].endPoint1 = GetJointByID(JointID.ShoulderCenter);
            //id_shoulder_right is 8. endpoint2 for the right collar bone
            boneArray[3].endPoint2 = GetJointByID(JointID.ShoulderRight);
            boneArray[3].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.ShoulderCenter)].jointVelocity, jointArray[GetJointByID(JointID.ShoulderRight)].jointVelocity);

            //right upper arm
            boneArray[4].boneID = "rightUpperArm";
            //id_shoulder_right is 8. end point1 for the right upper arm bone
            boneArray[4].endPoint1 = GetJointByID(JointID.ShoulderRight);
            //id_elbow_right is 9. end point2 for the right upper arm bone
            boneArray[4].endPoint2 = GetJointByID(JointID.ElbowRight);
            boneArray[4].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.ShoulderRight)].jointVelocity, jointArray[GetJointByID(JointID.ElbowRight)].jointVelocity);

            //right forearm
            boneArray[5].boneID = "rightForearm";
            //id_elbow_right is 9. end point1 for the right forearm bone
            boneArray[5].endPoint1 = GetJointByID(JointID.ElbowRight);
            //id_wrist_right is 10. end point2 for the right forearm bone
            boneArray[5].endPoint2 = GetJointByID(JointID.WristRight);
            boneArray[5].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.ElbowRight)].jointVelocity, jointArray[GetJointByID(JointID.WristRight)].jointVelocity);

            //right hand
            boneArray[6].boneID = "rightHand";
            //id_wrist_right is 10. end point1 for the right hand bone
            boneArray[6].endPoint1 = GetJointByID(JointID.WristRight);
            //id_hand_right is 11. end point2 for the right hand bone
            boneArray[6].endPoint2 = GetJointByID(JointID.HandRight);
            boneArray[6].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.WristRight)].jointVelocity, jointArray[GetJointByID(JointID.HandRight)].jointVelocity);

            //right hip
            boneArray[7].boneID = "rightHip";
            //id_hip_center is 0. end point1 for the right hip bone
            boneArray[7].endPoint1 = GetJointByID(JointID.HipCenter);
            //id_hip_right is 16. end point2 for the right hip bone
            boneArray[7].endPoint2 = GetJointByID(JointID.HipRight);
            boneArray[7].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.HipCenter)].jointVelocity, jointArray[GetJointByID(JointID.HipRight)].jointVelocity);

            //right upper leg
            boneArray[8].boneID = "rightUpperLeg";
            //id_hip_right is 16. end point1 for the right upper leg bone
            boneArray[8].endPoint1 = GetJointByID(JointID.HipRight);
            //id_knee_right is 17. end point2 for the right upper leg bone
            boneArray[8].endPoint2 = GetJointByID(JointID.KneeRight);
            boneArray[8].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.HipRight)].jointVelocity, jointArray[GetJointByID(JointID.KneeRight)].jointVelocity);

            //right lower leg
            boneArray[9].boneID = "rightLowerLeg";
            //id_knee_right is 17. end point1 for the right lower leg bone
            boneArray[9].endPoint1 = GetJointByID(JointID.KneeRight);
            //id_ankle_right is 18. end point2 for the right lower leg bone
            boneArray[9].endPoint2 = GetJointByID(JointID.AnkleRight);
            boneArray[9].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.KneeRight)].jointVelocity, jointArray[GetJointByID(JointID.AnkleRight)].jointVelocity);

            //right foot
            boneArray[10].boneID = "rightFoot";
            //id_ankle_right is 18. end point 1 for the right foot bone
            boneArray[10].endPoint1 = GetJointByID(JointID.AnkleRight);
            //id_foot_right is 19. end point 2 for the right foot bone
            boneArray[10].endPoint2 = GetJointByID(JointID.FootRight);
            boneArray[10].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.AnkleRight)].jointVelocity, jointArray[GetJointByID(JointID.FootRight)].jointVelocity);

            //left collar
            boneArray[11].boneID = "leftCollar";
            //id_shoulder_center is 2. end point1 for the left collar bone
            boneArray[11].endPoint1 = GetJointByID(JointID.ShoulderCenter);
            //id_shoulder_left is 4. end point2 for the left collar bone
            boneArray[11].endPoint2 = GetJointByID(JointID.ShoulderLeft);
            boneArray[11].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.ShoulderCenter)].jointVelocity, jointArray[GetJointByID(JointID.ShoulderLeft)].jointVelocity);

            //left upper arm
            boneArray[12].boneID = "leftUpperArm";
            //id_shoulder_left is 4. end point1 for the left upper arm bone
            boneArray[12].endPoint1 = GetJointByID(JointID.ShoulderLeft);
            //id_elbow_left is 5. end point2 for the left upper arm bone
            boneArray[12].endPoint2 = GetJointByID(JointID.ElbowLeft);
            boneArray[12].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.ShoulderLeft)].jointVelocity, jointArray[GetJointByID(JointID.ElbowLeft)].jointVelocity);

            //left forearm
            boneArray[13].boneID = "leftForearm";
            //id_elbow_left is 5. end point1 for the left forearm bone
            boneArray[13].endPoint1 = GetJointByID(JointID.ElbowLeft);
            //id_wrist_left is 6. end point2 for the left forearm bone
            boneArray[13].endPoint2 = GetJointByID(JointID.WristLeft);
            boneArray[13].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.ElbowLeft)].jointVelocity, jointArray[GetJointByID(JointID.WristLeft)].jointVelocity);

            //left hand
            boneArray[14].boneID = "leftHand";
            //id_wrist_left is 6. end point1 for the left hand bone
            boneArray[14].endPoint1 = GetJointByID(JointID.WristLeft);
            //id_hand_left is 7. end point2 for the left hand bone
            boneArray[14].endPoint2 = GetJointByID(JointID.HandLeft);
            boneArray[14].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.WristLeft)].jointVelocity, jointArray[GetJointByID(JointID.HandLeft)].jointVelocity);

            //left hip
            boneArray[15].boneID = "leftHip";
            //id_hip_center is 0. end point1 of the left hip bone
            boneArray[15].endPoint1 = GetJointByID(JointID.HipCenter);
            //id_hip_left is 12. end point2 for the left hip bone
            boneArray[15].endPoint2 = GetJointByID(JointID.HipLeft);
            boneArray[15].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.HipCenter)].jointVelocity, jointArray[GetJointByID(JointID.HipLeft)].jointVelocity);

            //left upper leg
            boneArray[16].boneID = "leftUpperLeg";
            //id_hip_left is 12. end point1 for the left upper leg bone
            boneArray[16].endPoint1 = GetJointByID(JointID.HipLeft);
            //id_knee_left is 13. end point2 for the left upper leg bone
            boneArray[16].endPoint2 = GetJointByID(JointID.KneeLeft);
            boneArray[16].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.HipLeft)].jointVelocity, jointArray[GetJointByID(JointID.KneeLeft)].jointVelocity);

            //left lower leg
            boneArray[17].boneID = "leftLowerLeg";
            //id_knee_left is 13. end point1 for the left lower leg bone
            boneArray[17].endPoint1 = GetJointByID(JointID.KneeLeft);
            //id_ankle_left is 14. end point2 for the left lower leg bone
            boneArray[17].endPoint2 = GetJointByID(JointID.AnkleLeft);
            boneArray[17].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.KneeLeft)].jointVelocity, jointArray[GetJointByID(JointID.AnkleLeft)].jointVelocity);

            //left foot
            boneArray[18].boneID = "leftFoot";
            //id_ankle_left is 14. end point1 for the left foot bone
            boneArray[18].endPoint1 = GetJointByID(JointID.AnkleLeft);
            //id_foot_left is 15. end point2 for the left foot bone
            boneArray[18].endPoint2 = GetJointByID(JointID.FootLeft);
            boneArray[18].boneVelocity = Vector3.Add(jointArray[GetJointByID(JointID.AnkleLeft)].jointVelocity, jointArray[GetJointByID(JointID.FootLeft)].jointVelocity);

            //set up vertex & triangle indices arrays for each bone

            //loop through bones
            for (int i = 0; i < boneArray.Length; i++) {

                // GetJointByID returns -1 for a joint that isn't in the array, so a mesh is built
                // only when both ends were found.
                if (boneArray[i].endPoint1 != -1 && boneArray[i].endPoint2 != -1) {
                    CreateBoneMesh(i, boneArray[i].endPoint1, boneArray[i].endPoint2);
                }
            }

            //Combine all meshes into a single larger mesh
            //(a) combine the vertex arrays (simply looping through all bones and copying each vertex array into the combined vertex array)
            //(b) combine the index arrays (must offset each index in the index array by the vertex offset)

            for (int i = 0; i < boneArray.Length; i++) {
                // Bone i's 8 vertices go to slots i*8 to i*8+7 and its 36 indices to i*36 to
                // i*36+35. Each local index is shifted by i*8, so local 2 of bone 3 becomes 26.
                // The largest index, 19*8+7 = 159, fits in a short. Every bone must already hold
                // an 8-entry vertexList and a 36-entry index list at this point.
                for (int j = 0; j < 8; j++) {
                    combinedVertexList[i * 8 + j] = boneArray[i].vertexList[j];
                }

                //36 indices per bone
                for (int j = 0; j < 36; j++) {
                    //offset each index by the bone's first vertex in the combined list
                    combinedTriangleListIndices[i * 36 + j] = (short)(boneArray[i].triangleListIndices[j] + i * 8);
                }
            }

        }

        //p1 and p2 is indices of the joint array
        public void CreateBoneMesh(int boneID, int p1, int p2) {

            //work out rotation matrix

            //y points up - default coordinate system
            Vector3 vUp = new Vector3(0.0f, 1f, 0.0f);

            //getting orientation of current bone
            //bone is defined by two points
            //skeleton bone vector
            Vector3 v = jointArray[p1].jointPos - jointArray[p2].jointPos;
            //normalize
            v = Vector3.Normalize(v);

            //dot product of bone v and up vector vUp (each unit length)
            float d = Vector3.Dot(v, vUp);

            //cross product of up vector vUp and bone v: the axis that turns vUp onto v, unit length unless the bone is vertical
            Vector3 axis = Vector3.Cross(vUp, v);
            if (axis != Vector3.Zero)
                axis.Normalize();
            //matrix that represents the axis of rotation and the angle that we need to rotate it through
            Matrix matRot = Matrix.CreateFromAxisAngle(axis, (float)Math.Acos(d));

            //x right and x left
            Vector3 T1 = new Vector3(1f, 0f, 0f);
            Vector3 T2 = new Vector3(-1f, 0f, 0f);

            //z out and z in
            Vector3 T3 = new Vector3(0f, 0f, 1f);
            // The four offsets are unit length and aligned to the x and z axes. Each end of the
            // bone gets four corners 1 unit from the joint, and matRot turns them to follow the
            // bone's direction.
            Vector3 T4 = new Vector3(0f, 0f, -1f);
            T1 = Vector3.Transform(T1, matRot);
            T2 = Vector3.Transform(T2, matRot);
            T3 = Vector3.Transform(T3, matRot);
            T4 = Vector3.Transform(T4, matRot);

            //vertex array for the bone
            boneArray[boneID].vertexList = new VertexPositionColor[8]; // 8 vertices for each bone

            //point+vertex on T1
            boneArray[boneID].vertexList[0] = new VertexPositionColor(Vector3.Add(jointArray[p1].jointPos, T1), Color.White);
            //point+vertex on T2
            boneArray[boneID].vertexList[1] = new VertexPositionColor(Vector3.Add(jointArray[p1].jointPos, T2), Color.White);
            //point+vertex on T3
            boneArray[boneID].vertexList[2] = new VertexPositionColor(Vector3.Add(jointArray[p1].jointPos, T3), Color.White);
            //point+vertex on T4
            boneArray[boneID].vertexList[3] = new VertexPositionColor(Vector3.Add(jointArray[p1].jointPos, T4), Color.White);

            // Vertices 4 to 7 repeat offsets 0 to 3 at the other joint, so vertex k and k+4 sit at
            // the same offset at opposite ends. The index table below depends on this pairing.
            boneArray[boneID].vertexList[4] = new VertexPositionColor(Vector3.Add(jointArray[p2].jointPos, T1), Color.White);
            boneArray[boneID].vertexList[5] = new VertexPositionColor(Vector3.Add(jointArray[p2].jointPos, T2), Color.White);
            boneArray[boneID].vertexList[6] = new VertexPositionColor(Vector3.Add(jointArray[p2].jointPos, T3), Color.White);
            boneArray[boneID].vertexList[7] = new VertexPositionColor(Vector3.Add(jointArray[p2].jointPos, T4), Color.White);

            //work out triangle list array

            //each bone consists of 6 quads, with each quad represented by 2 triangles (36 total)
            boneArray[boneID].triangleListIndices = new short[36];

            // Indices are local to this bone and must stay within 0 to 7, because ConnectBones
            // adds only i*8 to place them. These two triangles close the end at p1 (vertices 0 to
            // 3).
            boneArray[boneID].triangleListIndices[00] = 1;
            boneArray[boneID].triangleListIndices[01] = 3;
            boneArray[boneID].triangleListIndices[02] = 2;
            boneArray[boneID].triangleListIndices[03] = 3;
            boneArray[boneID].triangleListIndices[04] = 0;
            boneArray[boneID].triangleListIndices[05] = 2;

            // These two triangles close the end at p2 with the same pattern shifted by 4.
            boneArray[boneID].triangleListIndices[06] = 5;
            boneArray[boneID].triangleListIndices[07] = 7;
            boneArray[boneID].triangleListIndices[08] = 6;
            boneArray[boneID].triangleListIndices[09] = 7;
            boneArray[boneID].triangleListIndices[10] = 4;
            boneArray[boneID].triangleListIndices[11] = 6;

            // This side joins corners 0 and 2 at p1 to corners 4 and 6 at p2.
            boneArray[boneID].triangleListIndices[12] = 0;
            boneArray[boneID].triangleListIndices[13] = 2;
            boneArray[boneID].triangleListIndices[14] = 4;
            boneArray[boneID].triangleListIndices[15] = 6;
            boneArray[boneID].triangleListIndices[16] = 4;
            boneArray[boneID].triangleListIndices[17] = 2;

            // This side joins corners 1 and 2 to corners 5 and 6.
            boneArray[boneID].triangleListIndices[18] = 1;
            boneArray[boneID].triangleListIndices[19] = 2;
            boneArray[boneID].triangleListIndices[20] = 5;
            boneArray[boneID].triangleListIndices[21] = 6;
            boneArray[boneID].triangleListIndices[22] = 5;
            boneArray[boneID].triangleListIndices[23] = 2;

            // This side joins corners 0 and 3 to corners 4 and 7.
            boneArray[boneID].triangleListIndices[24] = 0;
            boneArray[boneID].triangleListIndices[25] = 3;
            boneArray[boneID].triangleListIndices[26] = 4;
            boneArray[boneID].triangleListIndices[27] = 4;
            boneArray[boneID].triangleListIndices[28] = 3;
            boneArray[boneID].triangleListIndices[29] = 7;

            // This side joins corners 1 and 3 to corners 5 and 7.
            boneArray[boneID].triangleListIndices[30] = 5;
            boneArray[boneID].triangleListIndices[31] = 3;
            boneArray[boneID].triangleListIndices[32] = 1;
            boneArray[boneID].triangleListIndices[33] = 3;
            boneArray[boneID].triangleListIndices[34] = 5;
            boneArray[boneID].triangleListIndices[35] = 7;
        }

        /// <summary>
        /// This must run before DrawBones, which uses basicEffect without checking it.
        /// </summary>
        public void CreateEffect(GraphicsDevice device) {
            //loading basic effect
            basicEffect = new BasicEffect(device);
        }

        //take combinedVertexList & combinedTriangleListIndices and draw it to the screen
        //pass into this method the default view and projection matrix
        public void DrawBones(GraphicsDevice device, Matrix view, Matrix projection) {
            // World is left at BasicEffect's default identity, so vertices are drawn at the joint
            // positions exactly as stored.
            basicEffect.View = view;
            basicEffect.Projection = projection;
            // An opacity of 0.3 lets the skeleton show as a see-through overlay.
            basicEffect.Alpha = 0.3f;

            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes) {
                pass.Apply();
                // This stays null until ConnectBones has run at least once, so nothing is drawn
                // before the first skeleton.
                if (combinedTriangleListIndices != null) {

                    // This draws 8*19 = 152 vertices and (36*19)/3 = 228 triangles, which covers
                    // bones 0 to 18. The data copied for slot 19 is left out of the draw.
                    device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, combinedVertexList, 0, 8 * 19, combinedTriangleListIndices, 0, (36 * 19) / 3);
                }
            }
        }

    }
}
