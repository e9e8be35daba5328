// Stand-in for Managed DirectX's DirectInput (Microsoft.DirectX.DirectInput): one attached game
// controller, the "stand-in pad" (X and Y axes, a hat and 16 buttons). Its buttons are the ButtonN
// tokens of the key script's current line; the axes stay centred and the hat is released.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.DirectX.DirectInput
{
    public enum DeviceClass { All = 0, Device = 1, Pointer = 2, Keyboard = 3, GameControl = 4 }

    [Flags]
    public enum EnumDevicesFlags { AllDevices = 0, AttachedOnly = 1 }

    [Flags]
    public enum DeviceObjectTypeFlags { All = 0, RelativeAxis = 1, AbsoluteAxis = 2, Axis = 3, PushButton = 4, Button = 12, PointOfView = 16 }

    [Flags]
    public enum CooperativeLevelFlags { Exclusive = 1, NonExclusive = 2, Foreground = 4, Background = 8 }

    public enum ParameterHow { Device = 0, ById = 1, ByOffset = 2 }

    /// <summary>Named only in using aliases.</summary>
    public enum JoystickOffset { }

    public struct DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
    }

    public class DeviceList : IEnumerable
    {
        readonly List<DeviceInstance> devices = new List<DeviceInstance>();

        internal DeviceList(IEnumerable<DeviceInstance> devices)
        {
            this.devices.AddRange(devices);
        }

        public IEnumerator GetEnumerator()
        {
            return devices.GetEnumerator();
        }
    }

    public static class Manager
    {
        internal static readonly Guid PadGuid = new Guid("5d1b6c2e-0000-4000-8000-000000000001");

        /// <summary>
        /// Flags are ignored, and one fixed pad is listed for GameControl or All and nothing for
        /// other classes; DirectInput lists the controllers actually present.
        /// </summary>
        public static DeviceList GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            List<DeviceInstance> list = new List<DeviceInstance>();
            if (deviceClass == DeviceClass.GameControl || deviceClass == DeviceClass.All)
                list.Add(new DeviceInstance { InstanceGuid = PadGuid });
            return new DeviceList(list);
        }
    }

    public struct DeviceObjectInstance
    {
        /// <summary>Type flags in the low byte, instance number in bits 8-23, as in DirectInput.</summary>
        public int ObjectId { get; internal set; }
    }

    public struct InputRange
    {
        public InputRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        internal int Min { get; private set; }
        internal int Max { get; private set; }
    }

    public class DeviceProperties
    {
        internal readonly Dictionary<int, InputRange> Ranges = new Dictionary<int, InputRange>();

        internal DeviceProperties() { }

        public bool AxisModeAbsolute { get; set; }

        public void SetRange(ParameterHow how, int obj, InputRange range)
        {
            Ranges[obj] = range;
        }
    }

    public class Device
    {
        const int PadButtons = 16;

        public Device(Guid deviceGuid)
        {
            if (deviceGuid != Manager.PadGuid)
                throw new ArgumentException("No such device.", "deviceGuid");
            Properties = new DeviceProperties();
            List<DeviceObjectInstance> objects = new List<DeviceObjectInstance>();
            objects.Add(new DeviceObjectInstance { ObjectId = (int)DeviceObjectTypeFlags.AbsoluteAxis });
            objects.Add(new DeviceObjectInstance { ObjectId = (int)DeviceObjectTypeFlags.AbsoluteAxis | 1 << 8 });
            objects.Add(new DeviceObjectInstance { ObjectId = (int)DeviceObjectTypeFlags.PointOfView });
            for (int i = 0; i < PadButtons; i++)
                objects.Add(new DeviceObjectInstance { ObjectId = (int)DeviceObjectTypeFlags.PushButton | i << 8 });
            Objects = objects.ToArray();
        }

        public DeviceObjectInstance[] Objects { get; private set; }
        public DeviceProperties Properties { get; private set; }
        internal CooperativeLevelFlags CooperativeLevel { get; private set; }
        internal bool Acquired { get; private set; }

        public void SetCooperativeLevel(IntPtr hwnd, CooperativeLevelFlags flags)
        {
            // The handle and flags are only stored and never checked; DirectInput rejects invalid
            // window handles and flag combinations.
            CooperativeLevel = flags;
        }

        public void Acquire()
        {
            Acquired = true;
        }

        public JoystickState CurrentJoystickState
        {
            get
            {
                // Reads buttons whether or not Acquire was called, where DirectInput fails on a
                // device that is not acquired.
                byte[] buttons = new byte[128];
                foreach (string token in StandIn.Held)
                {
                    int n;
                    if (token.StartsWith("Button", StringComparison.Ordinal)
                        && int.TryParse(token.Substring(6), out n) && n >= 0 && n < PadButtons)
                        buttons[n] = 128;
                }
                return new JoystickState(buttons);
            }
        }
    }

    public struct JoystickState
    {
        readonly byte[] buttons;

        internal JoystickState(byte[] buttons)
        {
            this.buttons = buttons;
        }

        /// <summary>
        /// Always 0 whatever range SetRange stored; DirectInput scales positions to the set range,
        /// so a centred axis reads its midpoint.
        /// </summary>
        public int X { get { return 0; } }
        public int Y { get { return 0; } }

        public byte[] GetButtons()
        {
            return buttons == null ? new byte[128] : (byte[])buttons.Clone();
        }

        public int[] GetPointOfView()
        {
            return new int[] { -1, -1, -1, -1 };
        }
    }
}
