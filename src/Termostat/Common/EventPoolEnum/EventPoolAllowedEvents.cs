/*
 * The global alias lets every file in the project name this namespace EventPoolEnum. Events are
 * fired and matched by ToString text, so renaming a member changes its label.
 */
global using EventPoolEnum = Termostat.Common.EventPoolEnum;

namespace Termostat.Common.EventPoolEnum
{
    /// <summary>
    /// Метки пула событий (метка - ToString() значения).
    /// </summary>
    public enum EventPoolAllowedEvents
    {
        OnExit,
        OnConnect,
        ReConnect,
        CurrentValueSet,
        OnStatusBarMsgCame,
        OnStatusBarArchProgress,
        OnNeedVisibleProgress,
        onNSArchLoading,
        onSettingsLoading,
        onDiagnostLoading,
        ontype_SizLoad,
        onMaxTHodLoad,
        onCurrentLoading,
        CurrentValueValidate
    }
}
