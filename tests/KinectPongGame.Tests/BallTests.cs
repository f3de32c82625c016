using System;
using Microsoft.Research.Kinect.Nui;
using Microsoft.Xna.Framework;
using Xunit;

namespace KinectPongGame.Tests {
    //the ball's play, through the MoveBall that Game1's Update calls; the court is 40 units wide, its far wall at z 16, its end at z 52
    public class BallTests {

        static void Play(Action<Game1> test) {
            using (Game1 game = new Game1()) {
                game.RunOneFrame();
                test(game);
            }
        }

        [Fact]
        public void BallBouncesOffTheWalls() {
            Play(game => {
                game.ballPos = new Vector3(19.5f, 0f, 30f);
                game.ballVelocity = new Vector3(10f, 0f, 0f);
                game.MoveBall(0.1f);
                Assert.Equal(new Vector3(-10f, 0f, 0f), game.ballVelocity);

                //still beyond the wall but moving away: no second turn
                game.MoveBall(0.01f);
                Assert.Equal(new Vector3(-10f, 0f, 0f), game.ballVelocity);

                game.ballPos = new Vector3(0f, 0f, 17f);
                game.ballVelocity = new Vector3(0f, 0f, -10f);
                game.MoveBall(0.1f);
                Assert.Equal(new Vector3(0f, 0f, 10f), game.ballVelocity);
            });
        }

        [Fact]
        public void BoneSendsTheBallBackWithItsVelocity() {
            Play(game => {
                SkeletonBoneData bones = game.skeletonBoneData;
                //all joints rest far behind the player but the right upper arm's, which move by (0,1,0) and (-1,0,-1)
                for (int j = 0; j < 20; j++) {
                    bones.SetID(j, (JointID)j);
                    bones.SetPos(j, new Vector3(0f, 0f, 200f));
                    bones.SetPos(j, new Vector3(0f, 0f, 200f));
                }
                bones.SetPos((int)JointID.ShoulderRight, new Vector3(5f, 9f, 40f));
                bones.SetPos((int)JointID.ShoulderRight, new Vector3(5f, 10f, 40f));
                bones.SetPos((int)JointID.ElbowRight, new Vector3(16f, 10f, 41f));
                bones.SetPos((int)JointID.ElbowRight, new Vector3(15f, 10f, 40f));
                bones.ConnectBones();

                game.ballPos = new Vector3(10f, 10f, 38f);
                game.ballVelocity = new Vector3(2f, 0f, 30f);
                game.MoveBall(0f);
                Assert.Equal(new Vector3(1f, 1f, -31f), game.ballVelocity);
            });
        }

        [Fact]
        public void BallPastThePlayerIsServedAgain() {
            Play(game => {
                game.ballPos = new Vector3(0f, 0f, 50f);
                game.ballVelocity = new Vector3(0f, 0f, 30f);
                game.MoveBall(0.1f);
                Assert.True(game.ballPos.Z < 20f && game.ballVelocity.Z > 0f);
            });
        }
    }
}
