// Stand-in for NGUI 2.x UIDragPanelContents (modified by the studio where noted): marks a widget whose drags scroll a draggable panel; keeps that panel (no drag input here).
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;
}
