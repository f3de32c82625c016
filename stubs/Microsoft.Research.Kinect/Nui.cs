// Stand-in for the Kinect sensor and its SDK runtime, which are a device and are not rebuilt here.
// It plays back a recorded skeleton: one line a frame, 60 numbers (x y z in metres for each JointID
// in order) for a frame with one tracked skeleton, an empty line for a frame where nobody is
// tracked. The file is KINECT_SKELETON_FILE, else skeleton.txt beside this assembly.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.Research.Kinect.Nui {
    public enum JointID {
        HipCenter, Spine, ShoulderCenter, Head,
        ShoulderLeft, ElbowLeft, WristLeft, HandLeft,
        ShoulderRight, ElbowRight, WristRight, HandRight,
        HipLeft, KneeLeft, AnkleLeft, FootLeft,
        HipRight, KneeRight, AnkleRight, FootRight
    }

    [Flags]
    public enum RuntimeOptions {
        UseSkeletalTracking = 1
    }

    public enum SkeletonTrackingState {
        NotTracked, Tracked
    }

    public struct Vector {
        public float X, Y, Z;
    }

    public struct Joint {
        public JointID ID;
        public Vector Position;
    }

    public class SkeletonData {
        public SkeletonTrackingState TrackingState;
        public Joint[] Joints;
    }

    public class SkeletonFrame {
        public SkeletonData[] Skeletons;
    }

    public class SkeletonFrameReadyEventArgs : EventArgs {
        public SkeletonFrame SkeletonFrame;
    }

    public class Runtime {
        public event EventHandler<SkeletonFrameReadyEventArgs> SkeletonFrameReady;

        private volatile bool running;

        //reads the recording, then raises SkeletonFrameReady about 30 times a second from its own thread
        public void Initialize(RuntimeOptions options) {
            string file = Environment.GetEnvironmentVariable("KINECT_SKELETON_FILE");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(AppContext.BaseDirectory, "skeleton.txt");
            string[] lines = File.ReadAllLines(file);
            float[][] frames = new float[lines.Length][];
            for (int i = 0; i < lines.Length; i++) {
                string[] parts = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 0 && parts.Length != 60)
                    throw new InvalidDataException(file + " line " + (i + 1) + ": 60 numbers or none expected, got " + parts.Length);
                frames[i] = Array.ConvertAll(parts, p => float.Parse(p, CultureInfo.InvariantCulture));
            }
            if ((options & RuntimeOptions.UseSkeletalTracking) == 0 || frames.Length == 0)
                return;

            running = true;
            Thread thread = new Thread(() => {
                for (int f = 0; running; f = (f + 1) % frames.Length) {
                    SkeletonFrameReady?.Invoke(this, new SkeletonFrameReadyEventArgs { SkeletonFrame = MakeFrame(frames[f]) });
                    Thread.Sleep(33);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Uninitialize() {
            running = false;
        }

        //an empty frame holds one skeleton that is not tracked, its joints at the origin
        private static SkeletonFrame MakeFrame(float[] numbers) {
            SkeletonData skeleton = new SkeletonData { Joints = new Joint[20] };
            skeleton.TrackingState = numbers.Length == 0 ? SkeletonTrackingState.NotTracked : SkeletonTrackingState.Tracked;
            for (int j = 0; j < 20; j++) {
                skeleton.Joints[j].ID = (JointID)j;
                if (numbers.Length != 0)
                    skeleton.Joints[j].Position = new Vector { X = numbers[j * 3], Y = numbers[j * 3 + 1], Z = numbers[j * 3 + 2] };
            }
            return new SkeletonFrame { Skeletons = new[] { skeleton } };
        }
    }
}
