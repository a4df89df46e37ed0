using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Message with a left and a right button. Either button hides the box, then calls its delegate. The right
/// button is hidden when its text is empty.
/// </summary>
public class MessageBox : MonoBehaviour
{
    public delegate void callbackFncs();

    public Text messageText;
    public Button leftButton;
    public Button rightButton;
    callbackFncs _leftBtnCallback;
    callbackFncs _rightBtnCallback;

    void Start()
    {
        leftButton.onClick.AddListener(() => {
            gameObject.SetActive(false);
            if (_leftBtnCallback != null)
            {
                _leftBtnCallback();
            }
        });

        rightButton.onClick.AddListener(() => {
            gameObject.SetActive(false);
            if (_rightBtnCallback != null)
            {
                _rightBtnCallback();
            }
        });
    }

    public void setLeftBtnDelegate(callbackFncs callback)
    {
        _leftBtnCallback = callback;
    }

    public void setRightBtnDelegate(callbackFncs callback)
    {
        _rightBtnCallback = callback;
    }

    public void Show(string message, string leftBtnText, string rightBtnText)
    {
        messageText.text = message;
        leftButton.GetComponentInChildren<Text>(true).text = leftBtnText;
        rightButton.GetComponentInChildren<Text>(true).text = rightBtnText;
        rightButton.gameObject.SetActive(rightBtnText != "");
        gameObject.SetActive(true);
    }
}
