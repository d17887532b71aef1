// Stand-in for the Xbox 360 controller, a device these machines lack: it attaches an SDL virtual game
// controller that MonoGame's GamePad reads like a real pad (PlayerIndex.One), and sets its buttons,
// sticks and triggers every frame from the keyboard (mapping in the README) and from what a test holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class VirtualGamePad : GameComponent
    {
        private const string Sdl = "libSDL2-2.0.so.0";

        [StructLayout(LayoutKind.Sequential)]
        private struct VirtualJoystickDesc
        {
            public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
            public uint button_mask, axis_mask;
            public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
        }

        [DllImport(Sdl)] private static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
        [DllImport(Sdl)] private static extern IntPtr SDL_GameControllerMappingForDeviceIndex(int deviceIndex);
        [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualHat(IntPtr joystick, int hat, byte value);
        [DllImport(Sdl)] private static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] private static extern int SDL_JoystickDetachVirtual(int deviceIndex);

        // The pad's buttons, each with its key and its name in SDL's game controller mapping.
        private static readonly (Buttons button, Keys key, string control)[] ButtonMap =
        {
            (Buttons.A, Keys.Z, "a"), (Buttons.B, Keys.X, "b"), (Buttons.X, Keys.C, "x"), (Buttons.Y, Keys.V, "y"),
            (Buttons.Start, Keys.Enter, "start"), (Buttons.DPadUp, Keys.PageUp, "dpup"), (Buttons.DPadDown, Keys.PageDown, "dpdown"),
        };

        private readonly int device;
        private readonly IntPtr joystick;
        private readonly Dictionary<string, string> mapping;
        private readonly byte[] hats = new byte[1];

        /// <summary>What a test holds down, besides the keys.</summary>
        public Buttons Held;
        public Vector2 LeftStick, RightStick;
        public float RightTrigger;

        public VirtualGamePad(Game game) : base(game)
        {
            var desc = new VirtualJoystickDesc { version = 1, type = 1, naxes = 6, nbuttons = 15, nhats = 1, name = Marshal.StringToHGlobalAnsi("Virtual Xbox 360 Controller") };
            device = SDL_JoystickAttachVirtualEx(ref desc);
            joystick = SDL_JoystickOpen(device);
            // SDL gives the pad a mapping of its own, which differs between SDL versions: follow it.
            mapping = Marshal.PtrToStringAnsi(SDL_GameControllerMappingForDeviceIndex(device)).Split(',')
                .Select(part => part.Split(':')).Where(pair => pair.Length == 2).ToDictionary(pair => pair[0], pair => pair[1].Trim('+', '-', '~'));
        }

        /// <summary>Sets a control of the mapping: a button, a hat direction or an axis (-1 to 1).</summary>
        private void Set(string control, float value)
        {
            string source = mapping[control];
            string[] index = source.Substring(1).Split('.');
            if (source[0] == 'b')
                SDL_JoystickSetVirtualButton(joystick, int.Parse(index[0]), (byte)(value > 0 ? 1 : 0));
            else if (source[0] == 'h')
                hats[int.Parse(index[0])] |= (byte)(value > 0 ? int.Parse(index[1]) : 0);
            else
                SDL_JoystickSetVirtualAxis(joystick, int.Parse(index[0]), (short)(MathHelper.Clamp(value, -1, 1) * short.MaxValue));
        }

        private static float Keys2(KeyboardState keys, Keys minus, Keys plus) => (keys.IsKeyDown(plus) ? 1 : 0) - (keys.IsKeyDown(minus) ? 1 : 0);

        public override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            hats[0] = 0;
            foreach (var (button, key, control) in ButtonMap)
                Set(control, (Held & button) != 0 || keys.IsKeyDown(key) ? 1 : 0);
            SDL_JoystickSetVirtualHat(joystick, 0, hats[0]);
            // SDL's stick axes point down where XNA's point up; a trigger's axis runs from -1 (released) to 1.
            Set("leftx", LeftStick.X + Keys2(keys, Keys.Left, Keys.Right));
            Set("lefty", -LeftStick.Y - Keys2(keys, Keys.Down, Keys.Up));
            Set("rightx", RightStick.X + Keys2(keys, Keys.A, Keys.D));
            Set("righty", -RightStick.Y - Keys2(keys, Keys.S, Keys.W));
            Set("righttrigger", (keys.IsKeyDown(Keys.Space) ? 1 : RightTrigger) * 2 - 1);
            base.Update(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            SDL_JoystickClose(joystick);
            SDL_JoystickDetachVirtual(device);
            base.Dispose(disposing);
        }
    }
}
