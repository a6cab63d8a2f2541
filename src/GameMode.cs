using System;

[System.Serializable]
public enum GameMode
{
    /// <summary>
    /// Game mode selection.
    /// </summary>
    Normal,
    Trial,
    Nightmare
}
