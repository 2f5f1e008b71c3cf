namespace LBTimelineUILib
{
    public enum ELBTimelineEvent
    {
        ELBTimelineEvent_BackgroundMenuRequested = 5,
        ELBTimelineEvent_ClosedStackMenuRequested = 4,
        ELBTimelineEvent_ContextMenuRequested = 2,
        ELBTimelineEvent_DoubleClickOnBackground = 8,
        ELBTimelineEvent_DoubleClickOnItem = 7,
        ELBTimelineEvent_EditLabel = 11,
        ELBTimelineEvent_FilesDropped = 6,
        ELBTimelineEvent_FlipSelected = 0x11,
        ELBTimelineEvent_GoToDate = 10,
        ELBTimelineEvent_ItemSelectionChanged = 0,
        ELBTimelineEvent_ItemSelectionCleared = 14,
        ELBTimelineEvent_MouseWheel = 15,
        ELBTimelineEvent_NeedMoreData = 12,
        ELBTimelineEvent_OpenStackMenuRequested = 3,
        ELBTimelineEvent_RangeSelected = 1,
        ELBTimelineEvent_ShowOnMap = 0x10,
        ELBTimelineEvent_StartDrag = 9,
        ELBTimelineEvent_TimebarMenuRequested = 13,
        /// <summary>
        /// One past the highest event value, 0x11 (17); values 0 to 17 are contiguous.
        /// </summary>
        ELBTimelineEventCOUNT = 0x12,
        /// <summary>
        /// Events the photo program's timeline controller has cases for (doing nothing but stop
        /// playback) that this control does not raise; numbered past COUNT to stay distinct.
        /// </summary>
        ELBTimelineEvent_OpenStack = 0x13,
        ELBTimelineEvent_StackExpandAll = 0x14,
        ELBTimelineEvent_StackCollapseAll = 0x15,
        ELBTimelineEvent_AddTags = 0x16
    }
}
