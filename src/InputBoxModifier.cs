using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reusable text prompt. Callers register OK/Cancel delegates and then read the entered text
/// through getUserInput from the OK delegate.
/// </summary>
public class InputBoxModifier : MonoBehaviour
{
    public delegate void callbackFncs();

    public InputField inputFieldText;
    public Button OkButton;
    public Button CancelButton;
    public Text promptText;
    protected callbackFncs _OKBtnCallback; //signifies that delegate method to call when OK button is pressed
    protected callbackFncs _CancelBtnCallback; //signifies that delegate method to call when Cancel button is pressed

    private bool _mustCallCallbackOK;
    private bool _mustCallCallbackCancel;
    private bool _formIsOnScreen;
    private string _userInputText;

    // Start is called before the first frame update
    void Start()
    {
        // The text is captured before the form is hidden and before the delegate runs, so an OK
        // delegate calling getUserInput sees what the user typed.
        OkButton.onClick.AddListener(() => {
            _userInputText = inputFieldText.text;
            gameObject.SetActive(false);
            _formIsOnScreen = false;
            // Both the flag and the null check guard the call. A delegate registered as null sets
            // the flag but is still skipped.
            if (_mustCallCallbackOK)
            {
                if (_OKBtnCallback != null)
                {
                    _OKBtnCallback();
                }
            }
        });

        CancelButton.onClick.AddListener(() => {
            gameObject.SetActive(false);
            _formIsOnScreen = false;
            if (_mustCallCallbackCancel)
            {
                if (_CancelBtnCallback != null)
                {
                    _CancelBtnCallback();
                }
            }
        });
    }

    public bool isOnScreen() { return _formIsOnScreen; }

    /// <summary>
    /// Clears any text from the previous use, then focuses the field so the user can type at once.
    /// </summary>
    public void Show()
    {
        inputFieldText.text = "";
        _userInputText = "";
        this.gameObject.SetActive(true);
        inputFieldText.Select();
        inputFieldText.ActivateInputField();
        _formIsOnScreen = true;
    }

    public void setPromptText(string text)
    {
        promptText.text = text;
    }

    public void setOKBtnDelegate(callbackFncs callback) //used to set the delegate function to call when OK button is clicked. 
    {
        _OKBtnCallback = callback;
        _mustCallCallbackOK = true;
    }

    public void setCancelBtnDelegate(callbackFncs callback) //used to set the delegate function to call when Cancel button is clicked. 
    {
        _CancelBtnCallback = callback;
        _mustCallCallbackCancel = true;
    }


    /// <summary>
    /// Resets the stored input, so getUserInput returns an empty string after a Hide.
    /// </summary>
    public void Hide()
    {
        _formIsOnScreen = false;
        _userInputText = "";
        this.gameObject.SetActive(false);
    }

    public string getUserInput()
    {
        return _userInputText;
    }
}
