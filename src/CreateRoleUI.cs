/*
 * Lets the player pick one of four role slots, choose a head image, enter a name and send a
 * create-role request. Each slot button opens the naming panel and records its slot number.
 * Clicking the image opens a native file dialog through WindowDll, uploads the chosen file with
 * httpSvc and keeps the returned string in headPath. The create button sends uid, slot, headPath
 * and name together, so headPath is still empty if no upload has succeeded. The panel is hidden
 * each time the screen is shown.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Protocol.Body;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CreateRoleUI : UIRoot
{
    [SerializeField]
    private Button btn_role1;
    [SerializeField]
    private Button btn_role2;
    [SerializeField]
    private Button btn_role3;
    [SerializeField]
    private Button btn_role4;
    [SerializeField]
    private Button btn_close;
    
    
    [Header("弹窗")]
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private InputField inputField_roleName;
    [SerializeField]
    private Button btn_create;
    [SerializeField]
    private RawImage image;

    /// <summary>
    /// Slot from the last role button clicked, 1 to 4; it stays 0 until a slot button is clicked.
    /// </summary>
    private int roleId;
    /// <summary>
    /// Set only by a successful upload callback, then sent as the head field of the request.
    /// </summary>
    private string headPath = string.Empty;

    private void Start()
    {
        btn_role1.onClick.AddListener(() => OnBtnClick(1));
        btn_role2.onClick.AddListener(() => OnBtnClick(2));
        btn_role3.onClick.AddListener(() => OnBtnClick(3));
        btn_role4.onClick.AddListener(() => OnBtnClick(4));
        // The image is a RawImage rather than a Button, so a pointer-down handler is registered on
        // its GameObject.
        OnClickDown(image.gameObject, OnImageClick);
        btn_create.onClick.AddListener(OnBtnCreateClick);
        btn_close.onClick.AddListener(OnBtnCloseClick);
    }

    private void OnBtnCloseClick()
    {
        panel.SetActive(false);
    }

    private void OnBtnCreateClick()
    {
        if (inputField_roleName.text=="")
        {
            this.Warn("角色名字不能为空！！！");
            return;
        }
        netSvc.SendMsg(new Protocol.Msg
        {
            cmd = Protocol.CMD.ReqCreateRole,
            reqCreateRole = new ReqCreateRole
            {
                uid = cacheSvc.UId,
                roleId = roleId,
                head = headPath,
                roleName = inputField_roleName.text
            }
        });
    }

    private void OnImageClick(UnityEngine.EventSystems.PointerEventData pointer, params object[] args)
    {
        // 调用文件打开窗口
        OpenFileName ofn = new OpenFileName();
        // The native dialog reads structSize to check the struct layout, so it must be the
        // marshalled size.
        ofn.structSize = Marshal.SizeOf(ofn);
        ofn.filter = "图片文件\0*.jpg;";
        // The buffers are pre-sized, and maxFile and maxFileTitle take their lengths so the dialog
        // knows how many characters it may write into each.
        ofn.file = new string(new char[260]);
        ofn.maxFile = ofn.file.Length;
        ofn.fileTitle = new string(new char[64]);
        ofn.maxFileTitle = ofn.fileTitle.Length;
        // Converted to backslash separators for the Windows dialog.
        ofn.initialDir = Application.streamingAssetsPath.Replace('/', '\\'); //默认路径
        ofn.title = "窗口标题";
        ofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
        //0x00080000 资源管理器格式 0x00001000 强制获取路径 0x00000800 强制路径存在 0x00000008 不改变当前路径
        if (WindowDll.GetOpenFileName(ofn))
        {
            this.Log("选择的文件：" + ofn.file);
            // The whole file is read into memory and uploaded under its bare file name; progress
            // arrives as a fraction and is logged as a percent, so 0.5 logs as 50.
            httpSvc.UploadImage(File.ReadAllBytes(ofn.file), Path.GetFileName(ofn.file), (progress) =>
            {
                this.Log("上传进度：" + (progress * 100f));
            }, (data) =>
            {
                // Only success changes headPath, so a failed upload leaves the previous value in
                // place.
                headPath = data;
                // The preview is loaded from the local file, not from the uploaded copy.
                image.texture = new WWW("file:///" + ofn.file).texture;
                this.ColorLog(PEUtils.LogColor.Green, "上传成功");
            }, (error) =>
            {
                this.Error("上传失败：" + error);
            });
        }
    }

    private void OnBtnClick(int index)
    {
        // Opening the panel does not clear the name field or headPath, so earlier entries carry
        // over between slots.
        panel.SetActive(true);
        roleId = index;
    }

    protected override void OnShow()
    {
        base.OnShow();
        // Hidden on every show so the screen starts at slot selection.
        panel.SetActive(false);
    }

    protected override void OnHide()
    {
        base.OnHide();
    }
}
