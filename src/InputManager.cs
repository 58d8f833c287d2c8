/*
 * Creates the generated input actions in Awake, enables their Player, Boat and Global maps, and
 * shares them through the InputSO asset.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    [SerializeField] private InputSO playerInput;

    private void Awake()
    {
        PlayerInput input = new PlayerInput();
        input.Player.Enable();
        input.Boat.Enable();
        input.Global.Enable();

        playerInput.SetInputAction(input);
    }
}
