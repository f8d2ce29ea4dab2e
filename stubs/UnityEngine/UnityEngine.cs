// Stand-in for the Unity engine: the members the launcher calls, played in a console player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        readonly List<IEnumerator> routines = new List<IEnumerator>();

        // Runs the routine at once up to its first yield, then one step a frame.
        public void StartCoroutine(IEnumerator routine)
        {
            if (Step(routine))
                routines.Add(routine);
        }

        // Stops only routines started by name; none are here.
        public void StopCoroutine(string methodName)
        {
        }

        static bool Step(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        // The player loop: Start(), then frames until Application.Quit() or no routine is left.
        public void Play()
        {
            Application.quit = false;
            GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(this, null);
            while (!Application.quit && routines.Count > 0)
            {
                Thread.Sleep(10);
                foreach (IEnumerator routine in routines.ToArray())
                {
                    if (!(routine.Current is Networking.WWW www && !www.isDone) && !Step(routine))
                        routines.Remove(routine);
                }
            }
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public static class Application
    {
        internal static bool quit;

        public static string dataPath
        {
            get { return Directory.GetCurrentDirectory() + "/Data"; }
        }

        /// <summary>
        /// Only prints the URL, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        /// <summary>
        /// Only sets the flag that ends the loop in Play, where Unity quits the player.
        /// </summary>
        public static void Quit()
        {
            quit = true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Only prints the size and ignores fullscreen, where Unity resizes the window.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Console.WriteLine("Window " + width + "x" + height);
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        string current;

        public string text
        {
            get { return current; }
            set { current = value; Console.WriteLine("Text: " + value); }
        }
    }

    public class Slider
    {
        float current;

        /// <summary>
        /// The value is stored unclamped, where Unity's Slider keeps it between minValue and
        /// maxValue.
        /// </summary>
        public float value
        {
            get { return current; }
            set { current = value; Console.WriteLine("Slider: " + value); }
        }
    }
}

namespace UnityEngine.Networking
{
    public class WWW
    {
        volatile bool done;

        public bool isDone { get { return done; } }
        public float progress { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

        public WWW(string url)
        {
            Task.Run(() => Get(url));
        }

        async Task Get(string url)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    long length = response.Content.Headers.ContentLength ?? 0;
                    Stream stream = await response.Content.ReadAsStreamAsync();
                    MemoryStream received = new MemoryStream();
                    byte[] chunk = new byte[8192];
                    int size;
                    while ((size = await stream.ReadAsync(chunk, 0, chunk.Length)) > 0)
                    {
                        received.Write(chunk, 0, size);
                        if (length > 0)
                            progress = (float)received.Length / length;
                    }
                    bytes = received.ToArray();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            done = true;
        }
    }
}
