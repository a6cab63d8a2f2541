// One short test per job of ../shared/JOBS.md, each run through the game's own code as the example host joins it.
using System.Linq;
using UnityEngine;
using Xunit;

public class JobTests
{
    [Fact]
    public void MainMenuStartsAWorldAtItsFirstLevel()
    {
        Run.Start();
        Run.Frames(30);
        Run.Press(KeyCode.Return);
        Run.Press(KeyCode.Return);
        var menu = Object.FindObjectOfType<MenuCam>();
        Run.Frames(5);
        Assert.Equal("Funtown", menu.top.text);
        Assert.Contains("0/", menu.bottom.text);
        Run.Press(KeyCode.Return);
        Run.Frames(60);
        Assert.Equal("Funtown/EnterGaxt", Run.Scene);
        Assert.Empty(Host.Errors);
    }
}
