/*
 * The start: registers the scenes and resources, loads MainScene and runs the player loop at about
 * 60 frames a second, executing the device lines read from standard input between frames, until
 * `quit` or the end of the input.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        private static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private static volatile bool inputEnded;

        public static void Main(string[] args)
        {
            Scenes.Register(Settings.Parse(args));
            SceneManager.LoadScene("MainScene");
            Thread reader = new Thread(ReadInput);
            reader.IsBackground = true;
            reader.Start();
            Stopwatch clock = Stopwatch.StartNew();
            double next = 0;
            while (!Device.Quit)
            {
                Run(Player.Frame);
                while (!Device.Quit && lines.TryDequeue(out string line))
                {
                    Run(() =>
                    {
                        string output = Device.Execute(line);
                        if (output != "")
                        {
                            Console.WriteLine(output);
                        }
                    });
                }
                if (inputEnded && lines.IsEmpty)
                {
                    break;
                }
                next += 1000.0 / 60;
                int wait = (int)(next - clock.Elapsed.TotalMilliseconds);
                if (wait > 0)
                {
                    Thread.Sleep(wait);
                }
                else
                {
                    next = clock.Elapsed.TotalMilliseconds;
                }
            }
            Environment.Exit(0);
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            inputEnded = true;
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
