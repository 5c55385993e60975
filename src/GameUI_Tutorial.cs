/*
 * Shows or hides a tutorial overlay and sets its Animator's integer State, writing it only when
 * the value changes.
 */
using UnityEngine;

public class GameUI_Tutorial : MonoBehaviour
{
    public GameObject tutorialUI;
    public Animator animator;

    public void _Start()
    {
        Show();
    }

    public void Show()
    {
        tutorialUI.SetActive(true);
    }

    public void Hide()
    {
        tutorialUI.SetActive(false);
    }

    public void SetAnimState(int state)
    {
        if(animator.GetInteger("State") != state)
            animator.SetInteger("State", state);
    }
}
