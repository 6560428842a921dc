/*
 * Shows one screen at a time. It activates the canvas child named after the requested UIRoot type
 * and hides the one shown before it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMgr:MonoSingleton<UIMgr>
{
    [SerializeField]GameObject canvas;

    private UIRoot currentUI;

    public void Init()
    {
        for (int i = 0; i < canvas.transform.childCount; i++)
        {
            // Every child except PopupMessage starts hidden. PopupMessage keeps its active state
            // across screen switches.
            if(canvas.transform.GetChild(i).name!= "PopupMessage")
            {
                canvas.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    public T SwitchUI<T> ()where T : UIRoot
    {
        string uiType = typeof(T).Name;
        // The screen must be a direct child of the canvas named exactly like its class. Otherwise
        // Find returns null and this line throws.
        T tempUI = canvas.transform.Find(uiType).GetComponent<T>();
        // Asking for the screen already shown returns it without running OnShow again.
        if (currentUI == tempUI)
        {
            return tempUI;
        }

        if(currentUI != null) 
        {
            currentUI.SetUIState(false);
        }
       
        tempUI.SetUIState(); 
        currentUI  = tempUI;

        return tempUI;
    }

    public T GetUI<T>() where T : UIRoot
    {
        string uiType = typeof(T).Name;
        // Lookup only. Visibility and currentUI are left unchanged.
        return canvas.transform.Find(uiType).GetComponent<T>();
        
    }


}
