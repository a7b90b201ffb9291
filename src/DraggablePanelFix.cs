/*
 * Each frame, sets this object's UIPanel clip size to the assigned widget container's local scale,
 * keeping the clip centre unchanged; does nothing until a container is assigned.
 */
using UnityEngine;

public class DraggablePanelFix : MonoBehaviour {

    public UIWidget widgetContainer;
    UIPanel panel;
	
    // Update is called once per frame
    void Update ()
    {
        if (widgetContainer == null) { return; }
        if (panel == null) { panel = GetComponent<UIPanel>(); }
        panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, widgetContainer.transform.localScale.x, widgetContainer.transform.localScale.y);
    }
}
