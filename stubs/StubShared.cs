// Stand-in helpers shared by the device stand-ins in this folder (ASCOM, MaxIm, TheSkyX).
// They are not the vendors' code: they read guide frames from PGM files a person makes and
// simulate a focuser's travel, so the program's own device code has something real to read.
//
// FOCUSLOCK_STUB_FRAMES names a folder of PGM images (P2 text or P5 binary, 8 or 16 bit). The
// frames are served in file-name order, one per FOCUSLOCK_STUB_FRAME_MS (default 1000 ms),
// starting over after the last. Arrays are [x, y], x across the width.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace FocusLockStubs
{
    internal static class StubFrames
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly object cacheLock = new object();
        private static string cachedFolder;
        private static List<int[,]> cachedFrames = new List<int[,]>();

        internal static int FramePeriodMs
        {
            get
            {
                int ms;
                return int.TryParse(Environment.GetEnvironmentVariable("FOCUSLOCK_STUB_FRAME_MS"), out ms) && ms > 0 ? ms : 1000;
            }
        }

        /// <summary>
        /// The number of the frame being served now, counted from the start of the process.
        /// </summary>
        internal static long FrameNumber
        {
            get { return clock.ElapsedMilliseconds / FramePeriodMs; }
        }

        /// <summary>
        /// The current frame, or null when no frame folder is set or it holds no PGM file.
        /// </summary>
        internal static int[,] TryGetFrame(out long frameNumber)
        {
            frameNumber = FrameNumber;
            List<int[,]> frames = Load();
            if (frames.Count == 0)
                return null;
            return frames[(int)(frameNumber % frames.Count)];
        }

        private static List<int[,]> Load()
        {
            string folder = Environment.GetEnvironmentVariable("FOCUSLOCK_STUB_FRAMES");
            lock (cacheLock)
            {
                if (folder != cachedFolder)
                {
                    cachedFolder = folder;
                    cachedFrames = new List<int[,]>();
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                    {
                        foreach (string file in Directory.GetFiles(folder, "*.pgm").OrderBy(f => f, StringComparer.Ordinal))
                            cachedFrames.Add(ReadPgm(File.ReadAllBytes(file)));
                    }
                }
                return cachedFrames;
            }
        }

        internal static int[,] ReadPgm(byte[] data)
        {
            int pos = 0;
            string magic = NextToken(data, ref pos);
            int width = int.Parse(NextToken(data, ref pos));
            int height = int.Parse(NextToken(data, ref pos));
            int maxValue = int.Parse(NextToken(data, ref pos));
            var image = new int[width, height];
            if (magic == "P2")
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        image[x, y] = int.Parse(NextToken(data, ref pos));
            }
            else if (magic == "P5")
            {
                pos++; // the single white space after the maximum value
                int bytesPerPixel = maxValue < 256 ? 1 : 2;
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        image[x, y] = bytesPerPixel == 1 ? data[pos] : data[pos] * 256 + data[pos + 1];
                        pos += bytesPerPixel;
                    }
            }
            else
            {
                throw new InvalidDataException("Not a PGM image: " + magic);
            }
            return image;
        }

        private static string NextToken(byte[] data, ref int pos)
        {
            while (pos < data.Length && (char.IsWhiteSpace((char)data[pos]) || data[pos] == '#'))
            {
                if (data[pos] == '#')
                    while (pos < data.Length && data[pos] != '\n') pos++;
                else
                    pos++;
            }
            var token = new StringBuilder();
            while (pos < data.Length && !char.IsWhiteSpace((char)data[pos]))
                token.Append((char)data[pos++]);
            return token.ToString();
        }
    }

    /// <summary>
    /// A focuser drive that travels to its target at a finite speed.
    /// </summary>
    internal class SimulatedDrive
    {
        private const double StepsPerSecond = 2000;
        private readonly Stopwatch moveClock = new Stopwatch();
        private int startPosition;
        private int target;

        internal SimulatedDrive(int position, int maxStep)
        {
            startPosition = target = position;
            MaxStep = maxStep;
        }

        internal int MaxStep { get; private set; }

        internal int Position
        {
            get
            {
                lock (moveClock)
                {
                    int travelled = (int)(moveClock.Elapsed.TotalSeconds * StepsPerSecond);
                    int distance = Math.Abs(target - startPosition);
                    return travelled >= distance ? target : startPosition + Math.Sign(target - startPosition) * travelled;
                }
            }
        }

        internal bool IsMoving
        {
            get { return Position != target; }
        }

        internal void MoveTo(int position)
        {
            lock (moveClock)
            {
                startPosition = Position;
                target = Math.Max(0, Math.Min(MaxStep, position));
                moveClock.Restart();
            }
        }
    }
}
