using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Research.Kinect.Nui;
using Primitives3D;

namespace KinectPongGame {
    //the game: Pong played with the bones of the player's tracked skeleton
    public class Game1 : Game {

        //joint positions are in metres; 20 units a metre keeps the bones' 1-unit corner offsets in proportion to the body
        internal const float Scale = 20f;

        //the court between the sensor and the player (about 2.2 m from it); its far wall is on the sensor's side
        static readonly Vector3 CourtMin = new Vector3(-1f, -0.95f, 0.8f) * Scale;
        static readonly Vector3 CourtMax = new Vector3(1f, 0.95f, 2.6f) * Scale;
        const float BallRadius = 0.1f * Scale;
        const float BallSpeed = 1.5f * Scale; //units a second

        GraphicsDeviceManager graphics;
        Runtime nui; //the Kinect sensor
        internal SkeletonBoneData skeletonBoneData;

        //last tracked skeleton, set on the sensor's thread; Update feeds each one once
        volatile SkeletonData skeleton;
        SkeletonData fedSkeleton;

        Matrix view;
        Matrix projection;

        //the ball: an octahedron with its normals pointing outward
        VertexPositionNormal[] ballVertices;
        short[] ballIndices = { 0, 4, 2, 1, 2, 4, 0, 3, 4, 1, 4, 3, 0, 2, 5, 1, 5, 2, 0, 5, 3, 1, 3, 5 };
        BasicEffect ballEffect;
        internal Vector3 ballPos;
        internal Vector3 ballVelocity;

        public Game1() {
            graphics = new GraphicsDeviceManager(this);
        }

        protected override void Initialize() {
            //start the sensor with skeletal tracking
            nui = new Runtime();
            nui.Initialize(RuntimeOptions.UseSkeletalTracking);
            nui.SkeletonFrameReady += nui_SkeletonFrameReady;

            skeletonBoneData = new SkeletonBoneData();
            skeletonBoneData.Init();

            ballVertices = new VertexPositionNormal[6];
            Vector3[] corners = { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ };
            for (int i = 0; i < 6; i++)
                ballVertices[i] = new VertexPositionNormal(corners[i] * BallRadius, corners[i]);
            Serve();

            base.Initialize();
        }

        protected override void LoadContent() {
            skeletonBoneData.CreateEffect(GraphicsDevice);
            ballEffect = new BasicEffect(GraphicsDevice);
            ballEffect.EnableDefaultLighting();

            //camera behind and above the player (about 2.2 m from the sensor), looking toward the sensor
            view = Matrix.CreateLookAt(new Vector3(0f, 0.5f, 4.6f) * Scale, new Vector3(0f, -0.1f, 1.5f) * Scale, Vector3.Up);
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 1f, 1000f);
        }

        protected override void UnloadContent() {
            //the game ends: stop the sensor
            nui.Uninitialize();
        }

        //keep the frame's first tracked skeleton; a frame with nobody tracked keeps the last one
        void nui_SkeletonFrameReady(object sender, SkeletonFrameReadyEventArgs e) {
            foreach (SkeletonData data in e.SkeletonFrame.Skeletons) {
                if (data.TrackingState == SkeletonTrackingState.Tracked) {
                    skeleton = data;
                    return;
                }
            }
        }

        protected override void Update(GameTime gameTime) {
            //back or escape ends the game
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
                Exit();

            //feed a new skeleton's 20 joints by slot, so the velocities are changes per skeleton frame
            SkeletonData tracked = skeleton;
            if (tracked != null && tracked != fedSkeleton) {
                int j = 0;
                foreach (Joint joint in tracked.Joints) {
                    skeletonBoneData.SetID(j, joint.ID);
                    skeletonBoneData.SetPos(j, new Vector3(joint.Position.X, joint.Position.Y, joint.Position.Z) * Scale);
                    j++;
                }
                skeletonBoneData.ConnectBones();
                fedSkeleton = tracked;
            }

            MoveBall((float)gameTime.ElapsedGameTime.TotalSeconds);

            base.Update(gameTime);
        }

        //serve from the far wall toward the player's right shoulder
        void Serve() {
            ballPos = new Vector3(0.35f * Scale, 0.45f * Scale, CourtMin.Z + BallRadius);
            ballVelocity = new Vector3(0f, 0f, BallSpeed);
        }

        internal void MoveBall(float seconds) {
            ballPos += ballVelocity * seconds;

            //bounce off the sides, the floor and ceiling, and the far wall
            if (ballPos.X - BallRadius < CourtMin.X && ballVelocity.X < 0 || ballPos.X + BallRadius > CourtMax.X && ballVelocity.X > 0)
                ballVelocity.X = -ballVelocity.X;
            if (ballPos.Y - BallRadius < CourtMin.Y && ballVelocity.Y < 0 || ballPos.Y + BallRadius > CourtMax.Y && ballVelocity.Y > 0)
                ballVelocity.Y = -ballVelocity.Y;
            if (ballPos.Z - BallRadius < CourtMin.Z && ballVelocity.Z < 0)
                ballVelocity.Z = -ballVelocity.Z;

            //coming toward the player, a bone within reach (its mesh is 1 unit from it) sends it back with the bone's velocity
            for (int i = 0; i < 19 && ballVelocity.Z > 0; i++) {
                SkeletonBoneData.BoneStruct bone = skeletonBoneData.boneArray[i];
                Vector3 p1 = skeletonBoneData.jointArray[bone.endPoint1].jointPos;
                Vector3 p2 = skeletonBoneData.jointArray[bone.endPoint2].jointPos;
                if (DistanceToSegment(ballPos, p1, p2) < BallRadius + 1f) {
                    ballVelocity.Z = -ballVelocity.Z;
                    ballVelocity += bone.boneVelocity;
                }
            }

            //past the player: serve again
            if (ballPos.Z > CourtMax.Z)
                Serve();
        }

        //distance from point p to the segment between a and b
        static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b) {
            Vector3 ab = b - a;
            float t = ab == Vector3.Zero ? 0f : MathHelper.Clamp(Vector3.Dot(p - a, ab) / ab.LengthSquared(), 0f, 1f);
            return Vector3.Distance(p, a + ab * t);
        }

        protected override void Draw(GameTime gameTime) {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            //the ball, lit, before the see-through skeleton
            ballEffect.World = Matrix.CreateTranslation(ballPos);
            ballEffect.View = view;
            ballEffect.Projection = projection;
            foreach (EffectPass pass in ballEffect.CurrentTechnique.Passes) {
                pass.Apply();
                GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, ballVertices, 0, 6, ballIndices, 0, 8);
            }

            //alpha blending lets the bones' 0.3 alpha show through
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            skeletonBoneData.DrawBones(GraphicsDevice, view, projection);

            base.Draw(gameTime);
        }
    }
}
