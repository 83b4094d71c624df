using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ralviria.Core.Commands;

namespace Ralviria.App.Web;

/// <summary>
/// Synthesised key presses. Used to replay, through WebView2, a chord that native code consumed.
/// </summary>
public static class NativeInput
{
    /// <summary>
    /// Replays a chord into a window. The destination is validated by
    /// <see cref="IsForeground"/>; the chord goes to whatever has focus inside it.
    /// </summary>
    public static void SendChord(KeyChord chord, nint window)
    {
        // SendInput targets the foreground window, so nothing is sent unless this window is in
        // front. A held physical modifier would merge with the replayed chord.
        if (!IsForeground(window) || ModifierHeld())
        {
            return;
        }

        // Command maps to Control on Windows.
        List<ushort> modifiers = [];
        if (chord.Modifiers.HasFlag(KeyModifiers.Command))
        {
            modifiers.Add(VkControl);
        }
        if (chord.Modifiers.HasFlag(KeyModifiers.Shift))
        {
            modifiers.Add(VkShift);
        }
        if (chord.Modifiers.HasFlag(KeyModifiers.Alt))
        {
            modifiers.Add(VkMenu);
        }

        // Modifiers go down, then the key goes down and up, then the modifiers release in reverse
        // order. Command+Shift+K gives six inputs: Ctrl↓ Shift↓ K↓ K↑ Shift↑ Ctrl↑.
        List<Input> inputs = [];
        foreach (ushort modifier in modifiers)
        {
            inputs.Add(Key(modifier, up: false));
        }
        inputs.Add(Key((ushort)chord.VirtualKey, up: false));
        inputs.Add(Key((ushort)chord.VirtualKey, up: true));
        for (int index = modifiers.Count - 1; index >= 0; index--)
        {
            inputs.Add(Key(modifiers[index], up: true));
        }

        Input[] sent = inputs.ToArray();
        // The size must match the native INPUT structure, or the whole batch is rejected.
        SendInput((uint)sent.Length, sent, Marshal.SizeOf<Input>());
    }

    /// <summary>
    /// A zero handle never counts as foreground.
    /// </summary>
    public static bool IsForeground(nint window) => window != 0 && GetForegroundWindow() == window;

    /// <summary>
    /// Whether any physical modifier (or the Windows key) is being held right now; it would
    /// combine with the chord being replayed.
    /// </summary>
    private static bool ModifierHeld() => new ushort[] { VkControl, VkShift, VkMenu, VkLWin, VkRWin }.Any(key => (GetAsyncKeyState(key) & unchecked((short)0x8000)) != 0);

    /// <summary>
    /// The scan code stays zero, and the virtual key alone identifies the key.
    /// </summary>
    private static Input Key(ushort virtualKey, bool up) => new()
    {
        Type = InputKeyboard,
        Union = new InputUnion
        {
            Keyboard = new KeyboardInput
            {
                VirtualKey = virtualKey,
                Flags = up ? KeyUp : 0u
            }
        }
    };

    // Mirrors of the Windows INPUT layout. The union is sized by its widest member, MouseInput.
    [StructLayout(LayoutKind.Sequential)]
    private struct Input
    {
        public uint Type;
        public InputUnion Union;
    }

    [StructLayout(LayoutKind.Explicit)]
    private struct InputUnion
    {
        [FieldOffset(0)] public MouseInput Mouse;
        [FieldOffset(0)] public KeyboardInput Keyboard;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct KeyboardInput
    {
        public ushort VirtualKey;
        public ushort ScanCode;
        public uint Flags;
        public uint Time;
        public nint ExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MouseInput
    {
        public int X;
        public int Y;
        public uint Data;
        public uint Flags;
        public uint Time;
        public nint ExtraInfo;
    }

    private const uint InputKeyboard = 1;
    private const uint KeyUp = 0x0002;
    private const ushort VkControl = 0x11;
    private const ushort VkShift = 0x10;
    private const ushort VkMenu = 0x12;
    private const ushort VkLWin = 0x5B;
    private const ushort VkRWin = 0x5C;

    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int key);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint count, Input[] inputs, int size);
}
