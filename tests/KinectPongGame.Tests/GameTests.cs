using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Research.Kinect.Nui;
using Microsoft.Xna.Framework;
using Xunit;

//one game at a time: MonoGame allows a single Game per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KinectPongGame.Tests {
    public class GameTests {

        //joint j of a recorded frame, in metres
        static Vector3 JointAt(int j, float shift) {
            // the two frames differ only by a shift of 1 m in x; for example, joint 5 with shift 1
            // is at (1.05, 0.5, 2.05).
            return new Vector3(0.05f * (j % 4) + shift, 0.1f * j, 2f + 0.01f * j);
        }

        static string FrameLine(float shift) {
            // the invariant format writes '.' decimals, matching the stub's invariant parse.
            return string.Join(" ", Enumerable.Range(0, 20).Select(j => { Vector3 p = JointAt(j, shift); return FormattableString.Invariant($"{p.X} {p.Y} {p.Z}"); }));
        }

        //which of the two recorded frames the game holds: 0, 1, or -1 for neither
        static int FrameHeld(SkeletonBoneData bones) {
            for (int f = 0; f < 2; f++) {
                bool all = true;
                for (int j = 0; j < 20; j++)
                    all &= bones.jointArray[j].jointID == (JointID)j && Vector3.Distance(bones.jointArray[j].jointPos, JointAt(j, f) * Game1.Scale) < 0.001f;
                if (all)
                    return f;
            }
            return -1;
        }

        [Fact]
        public void GameFeedsTheRecordedSkeleton() {
            string file = Path.GetTempFileName();
            // ReadAllLines turns the trailing "\n\n" into a third, empty line, so the playback
            // loops tracked, tracked, empty.
            File.WriteAllText(file, FrameLine(0) + "\n" + FrameLine(1) + "\n\n");
            Environment.SetEnvironmentVariable("KINECT_SKELETON_FILE", file);
            try {
                using (Game1 game = new Game1()) {
                    bool[] seen = new bool[2];
                    Stopwatch clock = Stopwatch.StartNew();
                    // the 10-second limit ends the loop if a frame never arrives; the assert after
                    // it then fails.
                    while (!(seen[0] && seen[1]) && clock.Elapsed.TotalSeconds < 10) {
                        game.RunOneFrame();
                        // frames before the combined list is set are skipped.
                        if (game.skeletonBoneData.combinedVertexList != null) {
                            int held = FrameHeld(game.skeletonBoneData);
                            Assert.NotEqual(-1, held);
                            seen[held] = true;
                        }
                    }
                    Assert.True(seen[0] && seen[1]);

                    //each bone's mesh is centred between its two joints
                    SkeletonBoneData bones = game.skeletonBoneData;
                    for (int i = 0; i < 19; i++) {
                        Vector3 sum = Vector3.Zero;
                        for (int k = 0; k < 8; k++)
                            sum += bones.combinedVertexList[i * 8 + k].Position;
                        Vector3 middle = (bones.jointArray[bones.boneArray[i].endPoint1].jointPos + bones.jointArray[bones.boneArray[i].endPoint2].jointPos) / 2;
                        Assert.True(Vector3.Distance(sum / 8, middle) < 0.001f);
                    }

                    //the empty frame leaves the last skeleton's joints
                    clock.Restart();
                    // with about 33 ms per recorded frame, half a second replays the empty frame
                    // several times.
                    while (clock.Elapsed.TotalSeconds < 0.5) {
                        game.RunOneFrame();
                        Assert.NotEqual(-1, FrameHeld(game.skeletonBoneData));
                    }
                }
            } finally {
                // in finally, so a failed assert still removes the file and the variable.
                Environment.SetEnvironmentVariable("KINECT_SKELETON_FILE", null);
                File.Delete(file);
            }
        }
    }
}
