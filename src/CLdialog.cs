/*
 * Drives a dialog box with one or two buttons; each button calls its optional action with the
 * dialog's GameObject and then destroys the dialog. Setup_1button_slow instead types the body text
 * in over UI time and keeps button 1 hidden until shortly after the text is complete. CanDismiss
 * refuses until one second has passed after that.
 */
using UnityEngine;
using UnityEngine.UI;

public class CLdialog : MonoBehaviour
{
	public delegate void ButtonAction();
	public delegate void ButtonActionWithSender(GameObject dialog);
	
	// Widgets
	public Image        backgroundImage;
	public Text         bodyText;
	public Button       button1;
	public Text         button1Text;
	public ButtonActionWithSender   button1Action;
    public Button       button2;
	public Text         button2Text;
	public ButtonActionWithSender   button2Action;

    // Text slowing
    private bool        slow;
    private int         slowCount   = 0;
    private float       slowAge     = 0.0f;
    private int         slowLength  = 0;
    private string      slowBodyText = string.Empty;
	
	public void Setup_1button (string _bodyText, string _buttonText, ButtonActionWithSender buttonAction, bool hideBackground)
	{
		bodyText.text    = _bodyText;
		button1Text.text = _buttonText;
		button1Action    = buttonAction;
		
		if(hideBackground)
		{
			// A fully transparent color, so only the panel contents show.
			backgroundImage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		}
	}

    public void Setup_1button_slow (string _bodyText, string _buttonText, ButtonActionWithSender buttonAction, bool hideBackground)
    {
        bodyText.text = string.Empty;
        button1.gameObject.SetActive (false);
        button1Text.text = _buttonText;
        button1Action = buttonAction;

        if (hideBackground)
        {
            backgroundImage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        }

        slow            = true;
        slowBodyText    = _bodyText;
        // Empty text gives slowLength 0, which skips the reveal; the button then appears after 0.5
        // s and CanDismiss turns true after 1 s.
        slowLength      = slowBodyText.Length;
    }
	
	public void Setup_2buttons (string _bodyText, string _button1Text, ButtonActionWithSender _button1Action, string _button2Text, ButtonActionWithSender _button2Action)
	{
		bodyText.text    = _bodyText;
		button1Text.text = _button1Text;
		button2Text.text = _button2Text;
		button1Action    = _button1Action;
		button2Action    = _button2Action;
	}

    public bool CanDismiss()
    {
        if (slow)
        {
            // slowAge restarts at zero once the text completes, so dismissal is blocked while text
            // appears and for one second afterwards.
            if (slowCount < slowLength || slowAge < 1.0f)
            {
                return false;
            }
        }

        return true;
    }

    void Update ()
    {
        if (slow)
        {
            if (slowCount < slowLength)
            {
                slowAge = slowAge + GameManager.GetInstance().GetUIDeltaTime();
                // One character is revealed per 0.05 s, so 40 characters are fully shown after 2.0
                // s.
                int target = Mathf.Min (slowLength, Mathf.FloorToInt(slowAge / 0.05f));
    
                if (slowCount < target)
                {
                    slowCount = target;

                    // The unrevealed rest sits inside a transparent color tag, so it keeps its
                    // space and the line wrapping does not shift as letters appear.
                    bodyText.text = slowBodyText.Substring(0, slowCount) + 
                            "<color=#00000000>" + slowBodyText.Substring (slowCount, slowLength - slowCount) + "</color>";
                    
                    if (slowCount >= slowLength)
                    {
                        slowAge = 0.0f;
                    }
                }
            }
            else
            {
                float prevAge = slowAge;
                slowAge = slowAge + GameManager.GetInstance().GetUIDeltaTime();

                // Fires once, 0.5 s after the text completes.
                if (prevAge < 0.5f && slowAge >= 0.5f)
                {
                    button1.gameObject.SetActive (true);
                }
            }
        }
    }
	
	public void OnButton1Pressed()
	{
		if(button1Action != null)
        {
			button1Action(this.gameObject);
        }

		// The action has already run with the dialog intact, and the dialog is destroyed after a
		// 0.01 s delay.
		Destroy(this.gameObject, 0.01f);
    }

    public void OnButton2Pressed()
    {
        if (button2Action != null)
        {
            button2Action(this.gameObject);           
        }
		
		Destroy(this.gameObject, 0.01f);
	}
}
