/*
 * A static input layer that is read by polling its properties. Bindings comes from the Player's
 * action set, and Control is InControl's active device. JUMP and GUN merge primary and alternate
 * bindings, the shift checks recorded by SetShifts, and touches on either half of the screen. The
 * direction properties run their held state through Repeater with one frame counter per direction,
 * so each should be read once per frame. SELECT, PAUSE, BACK and RESTART report only the frame on
 * which a press happens.
 */
using UnityEngine;
using System;
using InControl;
 
public static class Runput
{
    /// <summary>
    /// GunShift starts as LeftShift; the other three start at WinShift's zero value until SetShifts
    /// runs.
    /// </summary>
    public static WinShift GunShift = WinShift.LeftShift;
    public static WinShift AltGunShift;
    public static WinShift JumpShift;
    public static WinShift AltJumpShift;
    
    /// <summary>
    /// For each action it records LeftShift if that key is bound, else RightShift if bound, else
    /// None, so LeftShift wins when both are bound. JUMP and GUN read these cached values, so this
    /// must run again after bindings change.
    /// </summary>
    public static void SetShifts()
    {
        GunShift = Bindings.Gun.HasBinding(new KeyBindingSource(InControl.Key.LeftShift)) ? WinShift.LeftShift :
            Bindings.Gun.HasBinding(new KeyBindingSource(InControl.Key.RightShift)) ? WinShift.RightShift : WinShift.None;
        AltGunShift = Bindings.AltGun.HasBinding(new KeyBindingSource(InControl.Key.LeftShift)) ? WinShift.LeftShift :
            Bindings.AltGun.HasBinding(new KeyBindingSource(InControl.Key.RightShift)) ? WinShift.RightShift : WinShift.None;
        JumpShift = Bindings.Jump.HasBinding(new KeyBindingSource(InControl.Key.LeftShift)) ? WinShift.LeftShift : 
            Bindings.Jump.HasBinding(new KeyBindingSource(InControl.Key.RightShift)) ? WinShift.RightShift : WinShift.None;
        AltJumpShift = Bindings.AltJump.HasBinding(new KeyBindingSource(InControl.Key.LeftShift)) ? WinShift.LeftShift : 
            Bindings.AltJump.HasBinding(new KeyBindingSource(InControl.Key.RightShift)) ? WinShift.RightShift : WinShift.None;
    }
    
    
    public static bool winkey(int keycode)
    {
        return false;   
    }
    
    static RunActions bindings;
    static Player player;
    /// <summary>
    /// Caches the Player from Player.Get() on first use and reads its bindings on every access.
    /// </summary>
    public static RunActions Bindings {get{
        if(player == null) player = Player.Get();
        return player.bindings;
    }}
    static InputDevice control;
    static InControlManager m;
    /// <summary>
    /// Reads the InControlManager singleton instance, then returns InputManager.ActiveDevice, which
    /// may be null.
    /// </summary>
    public static InputDevice Control {get{
        m = SingletonMonoBehavior<InControlManager>.Instance;
        return InputManager.ActiveDevice;
    }}
		
	public static bool isPlayStation
	{
		get
		{
            // Case-insensitive match on the device name; false when there is no active device.
            return Control != null && Control.Name.ToLower().Contains("playstation");
		}
	}
 
	/// <summary>
	/// rate and delay are counted in Repeater calls; threshold is the stick deflection that counts
	/// as a direction.
	/// </summary>
	const int rate = 5;
	const int delay = 10;
	const float threshold = 0.6f;
	
    
    public static bool JUMP {get {
        var winshift = UnityEngine.Application.platform == RuntimePlatform.WindowsEditor ||
            UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer;
        // The winkey clauses are tried for whichever shift side SetShifts recorded. The action's
        // own IsPressed counts only off Windows or when no shift was recorded.
        bool pressed = winshift && JumpShift == WinShift.LeftShift && winkey(160) ||
            JumpShift == WinShift.RightShift && winkey(161) ||
            (!winshift || JumpShift == WinShift.None) && Bindings.Jump.IsPressed || 
            winshift && AltJumpShift == WinShift.LeftShift && winkey(160) ||
            AltJumpShift == WinShift.RightShift && winkey(161) ||
            (!winshift || AltJumpShift == WinShift.None) && Bindings.AltJump.IsPressed;
        // Any touch not in the Ended phase counts. Left of Screen.width / 2 (integer division,
        // 1081 gives 540) means jump, and GUN takes the rest.
        foreach(var touch in Input.touches)
            if(touch.phase != TouchPhase.Ended)
                pressed |= touch.position.x < Screen.width/2;
        
        return pressed;
    }}
    
    public static bool GUN {get{
        var winshift = UnityEngine.Application.platform == RuntimePlatform.WindowsEditor ||
            UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer;
        bool pressed = winshift && GunShift == WinShift.LeftShift && winkey(160) ||
        GunShift == WinShift.RightShift && winkey(161) ||
        (!winshift || GunShift == WinShift.None) && Bindings.Gun.IsPressed || 
        winshift && AltGunShift == WinShift.LeftShift && winkey(160) ||
        AltGunShift == WinShift.RightShift && winkey(161) ||
        (!winshift || AltGunShift == WinShift.None) && Bindings.AltGun.IsPressed;
        foreach(var touch in Input.touches)
            if(touch.phase != TouchPhase.Ended)
                pressed |= touch.position.x >= Screen.width/2;
        
        return pressed;
    }}
    
    static int rightframe;
    /// <summary>
    /// D-pad, arrow key or stick beyond 0.6 make one held flag for Repeater; this needs a non-null
    /// Control.
    /// </summary>
    public static bool RIGHT {get {
        return Repeater(
            Control.DPadRight.IsPressed ||
            UnityEngine.Input.GetKey(KeyCode.RightArrow) ||
            Control.LeftStickRight.Value > threshold
            , ref rightframe);
    }}
    static int leftframe;
    public static bool LEFT {get {
        return Repeater(
            Control.DPadLeft.IsPressed ||
            UnityEngine.Input.GetKey(KeyCode.LeftArrow) ||
            Control.LeftStickLeft.Value > threshold
        , ref leftframe);
    }}
    
    /// <summary>
    /// Held from the first call, it returns true on calls 1, 15, 20, 25 and so on, because 10 is
    /// not above delay and 15 is the next multiple of rate. Releasing resets the count to 0, and
    /// each extra read in the same frame advances it.
    /// </summary>
    public static bool Repeater(bool pressed, ref int frame)
    {
        if(pressed)
        {
            frame++;
            if(frame == 1) return true;
            if(frame > delay && frame % rate == 0) return true;
        }
        else frame = 0;
        return false;
    }
    
    static int upframe;
    public static bool UP {get {
        return Repeater(
            Control.DPadUp.IsPressed ||
            UnityEngine.Input.GetKey(KeyCode.UpArrow) ||
            Control.LeftStickUp.Value > threshold
        , ref upframe);
    }}
    static int downframe;
    public static bool DOWN {get {
        return Repeater(
            Control.DPadDown.IsPressed ||
            UnityEngine.Input.GetKey(KeyCode.DownArrow) ||
            Control.LeftStickDown.Value > threshold
        , ref downframe);
    }}
    
    /// <summary>
    /// Edge-triggered, so holding a key or button does not repeat.
    /// </summary>
    public static bool SELECT {get {
        return UnityEngine.Input.GetKeyDown(KeyCode.Space) ||
        Control.Action1.WasPressed ||
        UnityEngine.Input.GetKeyDown(KeyCode.Return) ||
        UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter);
    }}
    
    public static bool RESTART {get {
        return Bindings.Restart.WasPressed ||
			Bindings.AltRestart.WasPressed;
    }}
        
    public static bool ANY {get {
        // Setting every counter to 1 stops a direction that is already held from firing its
        // first-press true; it fires again only at call 15 or after a release.
        rightframe = leftframe = downframe = upframe = 1;
        return 
        UnityEngine.Input.anyKeyDown ||
        Control.AnyButton.WasPressed;
    }}
        
    static bool pausetouch;
    public static bool PAUSE { get {
        // Escape also satisfies BACK, so both report true on the same press.
        return UnityEngine.Input.GetKeyDown(KeyCode.Escape) ||
        Control.GetControl(InControl.InputControlType.Start).WasPressed ||
        Control.GetControl(InControl.InputControlType.Menu).WasPressed ||
        Control.GetControl(InControl.InputControlType.Options).WasPressed;
    } }
    
    public static bool BACK { get {
        return UnityEngine.Input.GetKeyDown(KeyCode.Escape) ||
        Control.GetControl(InControl.InputControlType.Back).WasPressed ||
        Control.GetControl(InControl.InputControlType.Select).WasPressed ||
        Control.GetControl(InControl.InputControlType.Share).WasPressed ||
        Control.GetControl(InControl.InputControlType.View).WasPressed ||
        Control.Action2.WasPressed;
    } }
    
    public static bool LEADER { get {
        // Level-triggered: true on every frame that Tab or Action4 is held.
        return UnityEngine.Input.GetKey(KeyCode.Tab) ||
        Control.Action4.IsPressed;
    } }
}
