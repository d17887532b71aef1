// Stand-in for the Xbox 360 controller, a device these machines lack: it attaches an SDL virtual game
// controller that MonoGame's GamePad reads like a real pad (PlayerIndex.One), and sets its buttons,
// sticks and triggers every frame from the keyboard (mapping in the README) and from what a test holds.
using System;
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
        [DllImport(Sdl)] private static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] private static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] private static extern int SDL_JoystickDetachVirtual(int deviceIndex);

        // SDL's game controller buttons in its order: A, B, X, Y, Back, Guide, Start, ..., D-pad up, down.
        private static readonly (Buttons button, Keys key, int index)[] ButtonMap =
        {
            (Buttons.A, Keys.Z, 0), (Buttons.B, Keys.X, 1), (Buttons.X, Keys.C, 2), (Buttons.Y, Keys.V, 3),
            (Buttons.Start, Keys.Enter, 6), (Buttons.DPadUp, Keys.PageUp, 11), (Buttons.DPadDown, Keys.PageDown, 12),
        };

        private readonly int device;
        private readonly IntPtr joystick;

        /// <summary>What a test holds down, besides the keys.</summary>
        public Buttons Held;
        public Vector2 LeftStick, RightStick;
        public float RightTrigger;

        public VirtualGamePad(Game game) : base(game)
        {
            var desc = new VirtualJoystickDesc { version = 1, type = 1, naxes = 6, nbuttons = 15, name = Marshal.StringToHGlobalAnsi("Virtual Xbox 360 Controller") };
            device = SDL_JoystickAttachVirtualEx(ref desc);
            joystick = SDL_JoystickOpen(device);
        }

        private static float Keys2(KeyboardState keys, Keys minus, Keys plus) => (keys.IsKeyDown(plus) ? 1 : 0) - (keys.IsKeyDown(minus) ? 1 : 0);

        private void SetAxis(int axis, float value) => SDL_JoystickSetVirtualAxis(joystick, axis, (short)(MathHelper.Clamp(value, -1, 1) * short.MaxValue));

        public override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            foreach (var (button, key, index) in ButtonMap)
                SDL_JoystickSetVirtualButton(joystick, index, (byte)((Held & button) != 0 || keys.IsKeyDown(key) ? 1 : 0));
            // SDL's stick axes point down where XNA's point up.
            SetAxis(0, LeftStick.X + Keys2(keys, Keys.Left, Keys.Right));
            SetAxis(1, -LeftStick.Y - Keys2(keys, Keys.Down, Keys.Up));
            SetAxis(2, RightStick.X + Keys2(keys, Keys.A, Keys.D));
            SetAxis(3, -RightStick.Y - Keys2(keys, Keys.S, Keys.W));
            SetAxis(5, keys.IsKeyDown(Keys.Space) ? 1 : RightTrigger);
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
