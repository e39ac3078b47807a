/*
 * Collects a user name, email and description in a dialog that is shown and hidden through a Fade.
 * Open stores a close callback and fades in; submitting hides the dialog and hands it to that
 * callback so the caller can read the trimmed fields, while cancelling only hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BugsplatModalDialog : MonoBehaviour
{
    [SerializeField] private Button    m_Submit;
    [SerializeField] private Button    m_Cancel;
    [SerializeField] private InputField m_Description;
    [SerializeField] private InputField m_UserName;
    [SerializeField] private InputField m_Email;

    [SerializeField] private Fade m_Fade;

    // Events
    private System.Action<BugsplatModalDialog> mOnCloseCallback;

    public string userName
    {
        set => m_UserName.text   = value;
        get => m_UserName.text.Trim();
    }

    public string userEmail 
    {
        set => m_Email.text = value;
        get => m_Email.text.Trim();
    }

    public string description 
    {
        set => m_Description.text = value;
        get => m_Description.text.Trim();
    }

    private void Awake()
    {
        m_Submit  .onClick.AddListener(OnSubmit);
        m_Cancel  .onClick.AddListener(OnCancel);
    }

    public void Open(System.Action<BugsplatModalDialog> onClose)
    {
        mOnCloseCallback = onClose;
        m_Fade.In();
    }

    public void Close()
    {
        // Hides at once: alpha and target both go to zero, with no fade-out.
        m_Fade.SetAlpha(0);
    }

    public void OnSubmit()
    {
        Close();
        mOnCloseCallback?.Invoke(this);
    }

    public void OnCancel()
    {
        Close();
    }
}
