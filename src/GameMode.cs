using System;

[System.Serializable]
public enum GameMode
{
    /// <summary>
    /// Game mode selection.
    /// </summary>
    Basic,
    Trial,
    Nightmare
}
