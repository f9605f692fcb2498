/*
 * Defines the contract a settings page meets and a delegate for saving a hotkey record.
 */
using System;
using PRIRONOR.Shared;

namespace PRIRONOR.SettingsUI
{
    internal interface ISettingsPage
    {
        string Name { get; }
        bool IsDirty { get; }
        bool Apply();

        event EventHandler StatusChange;
    }

    public delegate string SaveHotkeyMethod(MTHotkeyRec key, bool RemoveForm);
}
