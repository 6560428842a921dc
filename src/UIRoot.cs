/*
 * Base for UI screens. Awake caches the game root and the service singletons for subclasses.
 * SetUIState toggles the GameObject and runs the OnShow or OnHide hook. The pointer helpers attach
 * one PEListener to a target object on first use and store a callback plus arguments on it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIRoot : MonoBehaviour
{
    //方便子类操作
    protected GameRoot root;
    protected AudioSvc audioSvc ;

    protected NetSvc netSvc ;

    protected ResSvc resSvc ;

    protected HttpSvc httpSvc ;

    protected CacheSvc cacheSvc;



    private void Awake()
    {
        root = GameRoot.Instance;
        audioSvc = AudioSvc.Instance;
        netSvc = NetSvc.Instance;
        resSvc = ResSvc.Instance;
        httpSvc = HttpSvc.Instance;
        cacheSvc = CacheSvc.Instance;


    }

    /// <summary>
    /// The object is activated before OnShow runs and deactivated before OnHide runs.
    /// </summary>
    public void SetUIState(bool state = true)
    {
        gameObject.SetActive(state);

        if (state)
        {
            OnShow();
        }
        else
        {
            OnHide();
        }

    }

    protected virtual void OnShow()
    {

    }
    protected virtual void OnHide()
    {

    }



    /// <summary>
    /// One listener is reused per object, so every callback registered on that object shares it.
    /// </summary>
    private T GetOrAddComponent<T>(GameObject go) where T : Component
    {
        T t = go.GetComponent<T>();
        if (t == null)//获取组件为空则添加一个  主要用于按钮的点击事件
        {
            t = go.AddComponent<T>();
        }

        return t;
    }

    protected void OnEnter(GameObject go, Action<PointerEventData, object[]> enterCB, params object[] args)
    {
        PEListener listener = GetOrAddComponent<PEListener>(go);//PEListener为挂载的脚本
        listener.onEnter = enterCB;//属性listener（自定义的属性名）赋值出参数、
        // A params call with no extra arguments passes an empty array, not null, so this check
        // only skips an explicit null. Registering without arguments replaces earlier args with an
        // empty array, and all callbacks on one object see the last args stored.
        if (args != null)
        {
            listener.args = args;//挂载脚本的属性赋值为参数
        }

    }

    protected void OnExit(GameObject go, Action<PointerEventData, object[]> exitCB, params object[] args)
    {
        PEListener listener = GetOrAddComponent<PEListener>(go);//PEListener为挂载的脚本
        listener.onExit = exitCB;//属性listener（自定义的属性名）赋值出参数
        if (args != null)
        {
            listener.args = args;//挂载脚本的属性赋值为参数
        }
    }

    protected void OnClick(GameObject go, Action<PointerEventData, object[]> clickCB, params object[] args)
    {
        PEListener listener = GetOrAddComponent<PEListener>(go);//PEListener为挂载的脚本
        listener.onClick = clickCB;//属性listener（自定义的属性名）赋值出参数
        if (args != null)
        {
            listener.args = args;
        }
    }

    protected void OnClickDown(GameObject go, Action<PointerEventData, object[]> clickDownCB, params object[] args)
    {
        PEListener listener = GetOrAddComponent<PEListener>(go);//PEListener为挂载的脚本
        listener.onClickDown = clickDownCB;//属性listener（自定义的属性名）赋值出参数
        if (args != null)
        {
            listener.args = args;//挂载脚本的属性赋值为参数
        }
    }

    protected void OnClickUp(GameObject go, Action<PointerEventData, object[]> clickUpCB, params object[] args)
    {
        PEListener listener = GetOrAddComponent<PEListener>(go);//PEListener为挂载的脚本
        listener.onClickUp = clickUpCB;//属性listener（自定义的属性名）赋值出参数
        if (args != null)
        {
            listener.args = args;//挂载脚本的属性赋值为参数
        }
    }

    protected void OnDrag(GameObject go, Action<PointerEventData, object[]> dragCB, params object[] args)
    {
        PEListener listener = GetOrAddComponent<PEListener>(go);//PEListener为挂载的脚本
        listener.onDrag = dragCB;//属性listener（自定义的属性名）赋值出参数
        if (args != null)
        {
            listener.args = args;//挂载脚本的属性赋值为参数
        }
    }


    /// <summary>
    /// Removes every callback on the object at once. Unity destroys the component at the end of the
    /// frame, and nothing happens if none is attached.
    /// </summary>
    protected void RemovePEListener(GameObject go)
    {
        if (go.GetComponent<PEListener>())
        {
            Destroy(go.GetComponent<PEListener>());
        }

    }


}
