/*
 * Asset that shares one input action collection between components; Input stays null until
 * SetInputAction is called.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[CreateAssetMenu(fileName = "Input", menuName = "New Input")]
public class InputSO : ScriptableObject
{
    public IInputActionCollection Input { get; private set; }

    public void SetInputAction(IInputActionCollection action)
    {
        Input = action;
    }
}
