/*
 * An InControl action set with primary and alternate jump, gun and restart actions; the
 * constructor creates each one by name with no bindings attached.
 */
using UnityEngine;
using InControl;
 
 
public class RunActions : PlayerActionSet
{
    public PlayerAction Jump;
    public PlayerAction Gun;
    public PlayerAction Restart;
    
    public PlayerAction AltJump;
    public PlayerAction AltGun;
    public PlayerAction AltRestart;
    
    public RunActions()
    {
        this.Jump = CreatePlayerAction("Jump");
        this.Gun = CreatePlayerAction("Gun");
        this.Restart = CreatePlayerAction("Restart");
        this.AltJump = CreatePlayerAction("AltJump");
        this.AltGun = CreatePlayerAction("AltGun");
        this.AltRestart = CreatePlayerAction("AltRestart");
    }
}
