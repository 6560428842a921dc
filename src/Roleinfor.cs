/*
 * Shows a role's name, score, health bar and avatar. Init fills everything and starts the avatar
 * download. UpdateUI later redraws health and score, but only for states belonging to the
 * logged-in user.
 */
using UnityEngine;
using UnityEngine.UI;
using Protocol;
using Protocol.Body;

public class Roleinfor : MonoBehaviour
{
    [SerializeField] Image maxHp;
    [SerializeField] Image hp;
    [SerializeField] RawImage RoleImage;
    [SerializeField] Text name;
    [SerializeField] Text intergral;
    public RoleState RoleState;
    public bool change = true;

    public void Init(RoleState roleState)
    {
        this.name.text = roleState.roleName;
        RoleState = roleState;


        //头像 -更新血量
        float value = (float)RoleState.hp / RoleState.maxHp;

        hp.fillAmount = value;

        intergral.text = RoleState.integral.ToString();

        DownloadHead();

    }

    private void Update()
    {

    }

    public void UpdateUI(RoleState roleState)
    {
        if (roleState.uid != CacheSvc.Instance.UId)
        {
            return;
        }

        // This compares references, so only re-passing the very same object skips the redraw.
        if (roleState == RoleState)
        {

            return;
        }

        RoleState = roleState;

        //头像 -更新血量
        float value = (float)RoleState.hp / RoleState.maxHp;

        hp.fillAmount = value;

        maxHp.fillAmount = 1f;

        intergral.text = RoleState.integral.ToString();

    }

    void DownloadHead()
    {
        // The avatar comes from the cached user's Head, not from the role state passed to Init.
        // Progress and failures are logged, and the texture is applied on success.
        HttpSvc.Instance.DownloadImage(CacheSvc.Instance.User.Head, (float progress) =>
        {
            this.Log("头像下载进度：" + progress);

        }, (Texture2D tex) =>
        {
            RoleImage.texture = tex;
        },
       (string error) =>
       {
           this.Error("下载头像失败：" + error);
       });
    }

}
