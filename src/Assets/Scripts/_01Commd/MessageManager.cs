/*
 * A scene-wide singleton shows one status message at a time. ShowMessage sets the text and colour,
 * then a coroutine waits displayDuration seconds, fades alpha from 1 to 0 over fadeDuration, and
 * clears the text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

 namespace Assets.Scripts._01Commd
{
    public class MessageManager : MonoBehaviour
    {
        public static MessageManager Instance { get; private set; }

        [SerializeField] private Text messageText;
        [SerializeField] private float displayDuration = 1f; // 显示时间
        [SerializeField] private float fadeDuration = 1f; // 淡化时间


        private void Awake()
        {
            // The first instance to wake keeps Instance, and any later copy destroys its own
            // GameObject.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Debug.LogWarning("There should only be one instance of MessageManager.");
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            messageText.gameObject.SetActive(true);
            messageText.color = new Color(messageText.color.r, messageText.color.g, messageText.color.b, 1f);
        }

        public void ShowMessage(string message, Color color)
        {
            messageText.text = message;
            messageText.color = color;
            // Stopping the running fade first means a new message gets the full display time
            // instead of being blanked by an older coroutine.
            StopAllCoroutines();
            StartCoroutine(FadeOutMessage());
        }

        private IEnumerator FadeOutMessage()
        {
            yield return new WaitForSeconds(displayDuration);

            float elapsedTime = 0f;
            while (elapsedTime < fadeDuration)
            {
                // Alpha falls linearly. For example, with fadeDuration 1 and 0.25 s elapsed, alpha
                // is 0.75.
                float alpha = Mathf.Lerp(1f, 0f, elapsedTime / fadeDuration);
                messageText.color = new Color(messageText.color.r, messageText.color.g, messageText.color.b, alpha);
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            messageText.text = ""; // 清空文本
        }
    }
}
