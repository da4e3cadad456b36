/*
 * Builds two test cars, a follow camera and a top-down map camera, then drives them from lines
 * typed on standard input while printing each wheel and bumper value that changes. Build creates
 * the scene through EngineLoop.Build, clears the print and key caches, and hooks KeysToAxes into
 * the loop's beforeUpdate once per process. Run starts a background reader thread that handles
 * `frames` and `wait` itself and passes every other command to the main thread through
 * Terminal.OnMain, where Execute changes Input and the rigidbody. The main loop's callback calls
 * PrintChanges on each step and never asks to stop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Example
{
    // `example car`: the two cars of the code, which no scene of the repository holds. "Car" (the simple
    // WheelCollider car) stands at the origin, "CarController" (the WheelController car) beside it; both
    // read the same keys. The camera is the RtsCamera that CarController.Start makes follow its car; a map
    // camera has CameraFollow on that car. As Unity's default Input Manager does, the arrow keys and W/A/S/D
    // drive the Vertical and Horizontal axes (at once, without Unity's smoothing).
    public static class CarScene
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Last text printed under each label, such as "Car/WheelFL" or "CarController". Print
        /// compares against it so that a line appears only when its text changes. Build clears it
        /// so that a rebuilt scene prints all its values again.
        /// </summary>
        static readonly Dictionary<string, string> printed = new Dictionary<string, string>();
        /// <summary>
        /// For each axis name, whether any of its keys was held on the previous beforeUpdate.
        /// KeyAxis uses it to write 0 once on release and then leave the axis alone.
        /// </summary>
        static readonly Dictionary<string, bool> keysDrove = new Dictionary<string, bool>();
        /// <summary>
        /// Guards the beforeUpdate subscription. Without it, every further Build call would add
        /// another KeysToAxes handler, and the key mapping would run more than once per frame.
        /// </summary>
        static bool subscribed;

        /// <summary>
        /// The WheelCollider car. KeysToAxes and PrintChanges do nothing while it is null or
        /// destroyed, through Unity's bool conversion of objects.
        /// </summary>
        public static Car Car;
        /// <summary>
        /// The WheelController car, which is the target of `speed`, the one the map camera follows,
        /// and the source of the bumper printout.
        /// </summary>
        public static CarController Controller;

        public static void Build()
        {
            EngineLoop.Build(() =>
            {
                // The WheelController car stands 6 units along x from the first car. Both have
                // wheels at ±0.8 in x, so their bodies are apart.
                Car = BuildCar(new Vector3(0f, 0.5f, 0f));
                Controller = BuildController(new Vector3(6f, 0.5f, 0f));
                new GameObject("Main Camera", typeof(Camera), typeof(RtsCamera), typeof(CameraShake));
                GameObject map = new GameObject("MapCamera", typeof(Camera), typeof(CameraFollow));
                // The map camera starts disabled, 50 units up and pitched 90° so that it looks
                // straight down.
                map.GetComponent<Camera>().enabled = false;
                map.transform.position = new Vector3(0f, 50f, 0f);
                map.transform.eulerAngles = new Vector3(90f, 0f, 0f);
                // CameraFollow.Target is static, so this one assignment points the map camera's
                // CameraFollow at the controller car.
                CameraFollow.Target = Controller.transform;
            });
            printed.Clear();
            keysDrove.Clear();
            if (!subscribed)
            {
                subscribed = true;
                EngineLoop.beforeUpdate += KeysToAxes;
            }
        }

        /// <summary>
        /// The WheelController car is a 1200 kg rigidbody root with a centre-of-mass child 0.2
        /// below and 0.1 ahead, and four wheel children that each carry a WheelCollider. The list
        /// keeps the order FL, FR, RL, RR, so indices 0 and 1 become the steering pair and 2 and 3
        /// the driven pair.
        /// </summary>
        static Car BuildCar(Vector3 at)
        {
            GameObject go = new GameObject("Car", typeof(Rigidbody));
            go.transform.position = at;
            go.GetComponent<Rigidbody>().mass = 1200f;
            Transform com = Child("CentreOfMass", go.transform, new Vector3(0f, -0.2f, 0.1f));
            List<Transform> wheels = new List<Transform>();
            foreach (string name in new[] { "WheelFL", "WheelFR", "WheelRL", "WheelRR" })
            {
                Transform w = Child(name, go.transform, WheelPosition(name));
                // The wheel mesh is a cylinder laid on its side: its own y axis is the axle.
                w.localEulerAngles = new Vector3(0f, 0f, 90f);
                w.gameObject.AddComponent<WheelCollider>();
                wheels.Add(w);
            }
            Car car = go.AddComponent<Car>();
            car.centreOfMass = com;
            car.wheels = wheels;
            car.wheelsSteer = new[] { wheels[0], wheels[1] };
            car.wheelsPower = new[] { wheels[2], wheels[3] };
            car.motorPower = 5000f;
            car.maxTurn = 30f;
            return car;
        }

        /// <summary>
        /// The WheelController car has the same mass, centre of mass and wheel layout, plus bumpers
        /// 2.2 ahead and behind. The front axle (w[0], w[1]) steers and the rear one (w[2], w[3])
        /// is driven, so within each axle the names order must keep L before R.
        /// </summary>
        static CarController BuildController(Vector3 at)
        {
            GameObject go = new GameObject("CarController", typeof(Rigidbody));
            go.transform.position = at;
            go.GetComponent<Rigidbody>().mass = 1200f;
            Transform com = Child("COM", go.transform, new Vector3(0f, -0.2f, 0.1f));
            WheelController[] w = new WheelController[4];
            string[] names = { "WheelFL", "WheelFR", "WheelRL", "WheelRR" };
            for (int i = 0; i < 4; i++)
            {
                w[i] = Child(names[i], go.transform, WheelPosition(names[i])).gameObject.AddComponent<WheelController>();
            }
            CarController car = go.AddComponent<CarController>();
            car.COM = com;
            car.frontBumper = Child("FrontBumper", go.transform, new Vector3(0f, 0f, 2.2f)).gameObject.AddComponent<CarBumper>();
            car.rearBumper = Child("RearBumper", go.transform, new Vector3(0f, 0f, -2.2f)).gameObject.AddComponent<CarBumper>();
            car.axleInfos = new List<AxleInfo>
            {
                new AxleInfo { leftWheel = w[0], rightWheel = w[1], steering = true },
                new AxleInfo { leftWheel = w[2], rightWheel = w[3], motor = true },
            };
            return car;
        }

        static Vector3 WheelPosition(string name)
        {
            // The wheel name is read at fixed character positions: index 5 is F or R (front or
            // back) and index 6 is L or R (side). For example, "WheelRL" gives name[5] 'R' → z
            // -1.3 and name[6] 'L' → x -0.8, so the position is (-0.8, -0.2, -1.3). Names must
            // have at least seven characters.
            return new Vector3(name[6] == 'L' ? -0.8f : 0.8f, -0.2f, name[5] == 'F' ? 1.3f : -1.3f);
        }

        static Transform Child(string name, Transform parent, Vector3 localPosition)
        {
            Transform t = new GameObject(name).transform;
            // With worldPositionStays false, the new object keeps its local transform under the
            // parent, so localPosition below is relative to the car root.
            t.SetParent(parent, false);
            t.localPosition = localPosition;
            return t;
        }

        // The Input Manager's key axes: a held key sets its axis to ±1, and releasing all the axis's keys
        // returns it to 0. An axis that no key drives keeps what Input.SetAxis gave it (the `axis` command).
        static void KeysToAxes()
        {
            // Skips the mapping before the scene is built or after the car is destroyed.
            if (!Car)
            {
                return;
            }
            KeyAxis("Vertical", KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
            KeyAxis("Horizontal", KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
        }

        static void KeyAxis(string axis, KeyCode pos, KeyCode pos2, KeyCode neg, KeyCode neg2)
        {
            // Opposite keys cancel. Holding W and S together gives 1 - 1 = 0, and holding W with
            // UpArrow still gives 1.
            float value = (Input.GetKey(pos) || Input.GetKey(pos2) ? 1f : 0f) - (Input.GetKey(neg) || Input.GetKey(neg2) ? 1f : 0f);
            bool held = Input.GetKey(pos) || Input.GetKey(pos2) || Input.GetKey(neg) || Input.GetKey(neg2);
            // The axis is written while a key is held, and once more on the first frame after
            // release (drove true, held false), which sets it to 0. After that it keeps whatever
            // the `axis` command sets. For example, W held on frame 1 sets Vertical to 1,
            // releasing on frame 2 sets 0, and frame 3 writes nothing.
            if (held || (keysDrove.TryGetValue(axis, out bool drove) && drove))
            {
                Input.SetAxis(axis, value);
            }
            keysDrove[axis] = held;
        }

        public static void Run(string[] args)
        {
            Build();
            Console.WriteLine("car: commands down KEY, up KEY, key KEY, axis NAME VALUE, speed VALUE, frames N, wait SECONDS, quit");
            // The thread is marked background so that a Console.ReadLine still blocked on input
            // does not keep the process alive once the main loop ends.
            Thread reader = new Thread(Read) { IsBackground = true };
            reader.Start();
            // The callback returns false every time, so the run never ends through it. Ending
            // comes from quit or from the reader posting Application.Quit.
            EngineLoop.RunUntil(() =>
            {
                PrintChanges();
                return false;
            }, 0.02f, int.MaxValue, true);
        }

        /// <summary>
        /// Runs on the reader thread. `frames N` reads the starting frame count through
        /// Terminal.OnMain, then polls Time.frameCount every 5 ms. For example, start 100 with
        /// `frames 3` waits until frameCount reaches 103. `frames` and `wait` block only this
        /// thread, which delays the next commands while the main loop keeps stepping.
        /// </summary>
        static void Read()
        {
            string line;
            // Stops at end of input or once quit has been requested, then falls through to post
            // Application.Quit.
            while ((line = Console.ReadLine()) != null && !Application.quitRequested)
            {
                // Empty entries are dropped, so repeated spaces make no empty words and a blank
                // line is skipped.
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                if (words.Length == 2 && words[0] == "frames" && int.TryParse(words[1], out int frames))
                {
                    int start = Terminal.OnMain(() => Time.frameCount);
                    while (Time.frameCount < start + frames && !Application.quitRequested)
                    {
                        Thread.Sleep(5);
                    }
                }
                else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, Inv, out float seconds))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                }
                else
                {
                    Terminal.OnMain(() => { Execute(words); return 0; });
                }
            }
            // Posted rather than called directly, since this thread is not the main loop. It is
            // reached both at end of input and after `quit`.
            EngineLoop.Post(Application.Quit);
        }

        static void Execute(string[] words)
        {
            // value and number come only from the third word, as in `axis NAME VALUE`. The `speed`
            // case parses the second word into the same variable.
            string arg = words.Length > 1 ? words[1] : null;
            float value = 0f;
            bool number = words.Length > 2 && float.TryParse(words[2], NumberStyles.Float, Inv, out value);
            switch (words[0])
            {
                case "down":
                case "up":
                case "key":
                    // Enum.TryParse ignores case, so "w" finds KeyCode.W. It also accepts digits
                    // as raw enum values, and the int check turns `key 5` into an error instead.
                    if (!Enum.TryParse(arg, true, out KeyCode key) || int.TryParse(arg, out _))
                    {
                        Console.WriteLine("error: no key " + arg);
                    }
                    else
                    {
                        // `down` holds the key and `up` releases it. `key` holds and then releases
                        // it in the same call, so it is a press.
                        Input.SetKey(key, words[0] != "up");
                        if (words[0] == "key")
                        {
                            Input.SetKey(key, false);
                        }
                    }
                    break;
                case "axis":
                    if (arg == null || !number)
                    {
                        Console.WriteLine("error: axis NAME VALUE");
                    }
                    else
                    {
                        Input.SetAxis(arg, value);
                    }
                    break;
                case "speed":
                    if (arg == null || !float.TryParse(arg, NumberStyles.Float, Inv, out value))
                    {
                        Console.WriteLine("error: speed VALUE");
                    }
                    else
                    {
                        Rigidbody rb = Controller.GetComponent<Rigidbody>();
                        // Sets the controller car's velocity to VALUE along its current forward
                        // direction. For example, `speed 10` while facing +z gives (0, 0, 10).
                        rb.velocity = Controller.transform.forward * value;
                    }
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("error: unknown command " + words[0]);
                    break;
            }
        }

        // One line for each wheel (and the controller car's bumpers) whose values changed since the last print.
        static void PrintChanges()
        {
            if (!Car || !Controller)
            {
                return;
            }
            foreach (Transform w in Car.wheels)
            {
                WheelCollider c = w.GetComponent<WheelCollider>();
                // The invariant culture with at most two decimals prints 1250.5 as "1250.5" and
                // 0.333 as "0.33". Small changes below that precision therefore print nothing new.
                Print("Car/" + w.name, string.Format(Inv, "torque {0:0.##} brake {1:0.##} steer {2:0.##}", c.motorTorque, c.brakeTorque, c.steerAngle));
            }
            foreach (AxleInfo axle in Controller.axleInfos)
            {
                foreach (WheelController c in new[] { axle.leftWheel, axle.rightWheel })
                {
                    Print("CarController/" + c.name, string.Format(Inv, "torque {0:0.##} brake {1:0.##} steer {2:0.##} spring {3:0.##} damper {4:0.##}/{5:0.##}",
                        c.motorTorque, c.brakeTorque, c.steerAngle, c.springForce, c.damperUnitBumpForce, c.damperUnitReboundForce));
                }
            }
            Print("CarController", string.Format(Inv, "speed {0:0.##} front bumper {1} rear bumper {2}",
                Controller.speed, Controller.frontBumper.isEnabled ? "on" : "off", Controller.rearBumper.isEnabled ? "on" : "off"));
        }

        static void Print(string name, string text)
        {
            // The first call for a name always writes. Later calls write only when the text
            // differs from the remembered one, which is then replaced.
            if (!printed.TryGetValue(name, out string last) || last != text)
            {
                printed[name] = text;
                Console.WriteLine(name + ": " + text);
            }
        }
    }
}
