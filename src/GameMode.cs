/*
 * Names three game modes; the enum is marked serializable.
 */
using System;

[System.Serializable]
public enum GameMode
{
    Normal,
    Trial,
    Nightmare
}
