using NY.Common.Bus;

namespace NYAppCommon.Events.MainMessages
{
    /// <summary>
    /// A button of the centre area was toggled (for example the info selector, "btnInfoSelector").
    /// </summary>
    public class WorkCenterFormButtonClickEvent : Event
    {
        public string ButtonName { get; set; }
        public bool IsChecked { get; set; }
    }
}
