using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Research.Kinect.Nui;

namespace KinectPongGame {
    //the game: tracks the player's skeleton and draws its bones
    public class Game1 : Game {

        //joint positions are in metres; 20 units a metre keeps the bones' 1-unit corner offsets in proportion to the body
        internal const float Scale = 20f;

        GraphicsDeviceManager graphics;
        Runtime nui; //the Kinect sensor
        internal SkeletonBoneData skeletonBoneData;

        //last tracked skeleton, set on the sensor's thread; Update feeds each one once
        volatile SkeletonData skeleton;
        SkeletonData fedSkeleton;

        Matrix view;
        Matrix projection;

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

            base.Initialize();
        }

        protected override void LoadContent() {
            skeletonBoneData.CreateEffect(GraphicsDevice);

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

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime) {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            //alpha blending lets the bones' 0.3 alpha show through
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            skeletonBoneData.DrawBones(GraphicsDevice, view, projection);

            base.Draw(gameTime);
        }
    }
}
