// The game's input actions, in the shape the Input System's code generator gives the wrapper of PlayerInput.inputactions.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public partial class @PlayerInput : IInputActionCollection2, IDisposable
{
    /// <summary>
    /// The one asset that every map and action of this wrapper belongs to; it is set only in the
    /// constructor, and Dispose destroys it.
    /// </summary>
    public InputActionAsset asset { get; }

    /// <summary>
    /// Builds the asset from the JSON below, then looks up every map and action by name, so the
    /// fields and the JSON must use the same names.
    /// </summary>
    public @PlayerInput()
    {
        // Three maps: Player (E interact, left and right mouse for fire and alt fire, Q switch
        // tool), Boat (A/D steer, S/W throttle, F headlight) and Global with no actions; the
        // quotes are doubled because the string is verbatim.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""PlayerInput"",
    ""maps"": [
        {
            ""name"": ""Player"",
            ""id"": ""dba5f4b1-49bc-4e72-8134-c52556663592"",
            ""actions"": [
                { ""name"": ""UseInteract"", ""type"": ""Button"", ""id"": ""927ec06c-0364-4475-a385-1b19844c3c2a"", ""expectedControlType"": ""Button"" },
                { ""name"": ""Fire"", ""type"": ""Button"", ""id"": ""83edf015-503d-40b5-aba5-bf5526ff4e53"", ""expectedControlType"": ""Button"" },
                { ""name"": ""AltFire"", ""type"": ""Button"", ""id"": ""ee5260c1-af2c-4e8e-814c-46377b32ce49"", ""expectedControlType"": ""Button"" },
                { ""name"": ""SwitchTool"", ""type"": ""Button"", ""id"": ""a452620b-7045-4d4d-a259-bf18fa7758bc"", ""expectedControlType"": ""Button"" }
            ],
            ""bindings"": [
                { ""name"": """", ""id"": ""74d48d55-e4f3-41ec-9ff0-56dcb139144f"", ""path"": ""<Keyboard>/e"", ""action"": ""UseInteract"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""id"": ""f42fb38b-2717-4b1d-9f65-99899cb2f5d7"", ""path"": ""<Mouse>/leftButton"", ""action"": ""Fire"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""id"": ""1b5599b6-3d22-4e95-9175-d74d32c8766f"", ""path"": ""<Mouse>/rightButton"", ""action"": ""AltFire"", ""isComposite"": false, ""isPartOfComposite"": false },
                { ""name"": """", ""id"": ""a650034f-7451-4976-8e5f-aafe4521e1ed"", ""path"": ""<Keyboard>/q"", ""action"": ""SwitchTool"", ""isComposite"": false, ""isPartOfComposite"": false }
            ]
        },
        {
            ""name"": ""Boat"",
            ""id"": ""99adb3d7-914d-49b7-8e61-dc61b61a4b6a"",
            ""actions"": [
                { ""name"": ""Steer"", ""type"": ""Value"", ""id"": ""1bac630e-1cea-469f-b7b5-545ebd309d89"", ""expectedControlType"": ""Axis"" },
                { ""name"": ""Throttle"", ""type"": ""Value"", ""id"": ""14feed89-30b4-40c5-bfff-74fcb51da3af"", ""expectedControlType"": ""Axis"" },
                { ""name"": ""Headlight"", ""type"": ""Button"", ""id"": ""a36ffaba-425c-45fb-bb34-0fef0cdb2061"", ""expectedControlType"": ""Button"" }
            ],
            ""bindings"": [
                { ""name"": ""1D Axis"", ""id"": ""7de9a740-33a3-41ab-97bc-5866d23f6b30"", ""path"": ""1DAxis"", ""action"": ""Steer"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""negative"", ""id"": ""4a69eb78-efaa-4fac-bac0-f29857680a2b"", ""path"": ""<Keyboard>/a"", ""action"": ""Steer"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""positive"", ""id"": ""9db4c068-c1f9-44a9-8c68-9a696a5c9c6f"", ""path"": ""<Keyboard>/d"", ""action"": ""Steer"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""1D Axis"", ""id"": ""ec77e634-0b6b-4faa-8e39-5aa09e1f39e6"", ""path"": ""1DAxis"", ""action"": ""Throttle"", ""isComposite"": true, ""isPartOfComposite"": false },
                { ""name"": ""negative"", ""id"": ""356697ee-8990-4738-a970-ab730a4a761d"", ""path"": ""<Keyboard>/s"", ""action"": ""Throttle"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": ""positive"", ""id"": ""14cd7c4d-ee3d-43f7-9b11-dcba47ef155e"", ""path"": ""<Keyboard>/w"", ""action"": ""Throttle"", ""isComposite"": false, ""isPartOfComposite"": true },
                { ""name"": """", ""id"": ""f684271d-caf2-4e31-bc67-fabe0a61b99c"", ""path"": ""<Keyboard>/f"", ""action"": ""Headlight"", ""isComposite"": false, ""isPartOfComposite"": false }
            ]
        },
        {
            ""name"": ""Global"",
            ""id"": ""974172e6-516b-44a5-8147-f6b27d036724"",
            ""actions"": [],
            ""bindings"": []
        }
    ],
    ""controlSchemes"": []
}");
        // Player
        m_Player = asset.FindActionMap("Player", throwIfNotFound: true);
        // throwIfNotFound makes a name missing from the JSON fail here, when the wrapper is built,
        // instead of leaving a null field that would fail later when PlayerEquipment subscribes to
        // it.
        m_Player_UseInteract = m_Player.FindAction("UseInteract", throwIfNotFound: true);
        m_Player_Fire = m_Player.FindAction("Fire", throwIfNotFound: true);
        m_Player_AltFire = m_Player.FindAction("AltFire", throwIfNotFound: true);
        m_Player_SwitchTool = m_Player.FindAction("SwitchTool", throwIfNotFound: true);
        // Boat
        m_Boat = asset.FindActionMap("Boat", throwIfNotFound: true);
        // Steer and Throttle are 1D Axis composites, so each reads as a float from -1 (A or S) to
        // 1 (D or W).
        m_Boat_Steer = m_Boat.FindAction("Steer", throwIfNotFound: true);
        m_Boat_Throttle = m_Boat.FindAction("Throttle", throwIfNotFound: true);
        m_Boat_Headlight = m_Boat.FindAction("Headlight", throwIfNotFound: true);
        // Global
        m_Global = asset.FindActionMap("Global", throwIfNotFound: true);
    }

    /// <summary>
    /// Destroy removes the asset at the end of the current frame, not at once; the map and action
    /// fields still hold what was found in it.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(asset);
    }

    public bool Contains(InputAction action) => asset.Contains(action);

    /// <summary>
    /// Runs over every action of every map in the asset.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Enables all three maps at once; actions raise no started or canceled callbacks until their
    /// map is enabled, here or through a map view's Enable.
    /// </summary>
    public void Enable() => asset.Enable();

    public void Disable() => asset.Disable();

    /// <summary>
    /// Unlike the constructor's lookups, this returns null by default when nothing matches; the
    /// asset also accepts "Map/Action" to pick an action within one map.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) => asset.FindAction(actionNameOrId, throwIfNotFound);

    // Player
    private readonly InputActionMap m_Player;
    /// <summary>
    /// Filled once by the constructor and read through PlayerActions, which keeps no references of
    /// its own.
    /// </summary>
    private readonly InputAction m_Player_UseInteract;
    private readonly InputAction m_Player_Fire;
    private readonly InputAction m_Player_AltFire;
    private readonly InputAction m_Player_SwitchTool;

    public struct PlayerActions
    {
        private @PlayerInput m_Wrapper;

        public PlayerActions(@PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction @UseInteract => m_Wrapper.m_Player_UseInteract;
        public InputAction @Fire => m_Wrapper.m_Player_Fire;
        public InputAction @AltFire => m_Wrapper.m_Player_AltFire;
        public InputAction @SwitchTool => m_Wrapper.m_Player_SwitchTool;
        /// <summary>
        /// Get returns the map itself; Enable, Disable and enabled below act only on it, leaving
        /// Boat and Global as they are.
        /// </summary>
        public InputActionMap Get() => m_Wrapper.m_Player;
        public void Enable() => Get().Enable();
        public void Disable() => Get().Disable();
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets a PlayerActions be passed wherever an InputActionMap is expected, by way of Get.
        /// </summary>
        public static implicit operator InputActionMap(PlayerActions set) => set.Get();
    }

    /// <summary>
    /// The @ only marks the name as written; C# callers use it as Player.
    /// </summary>
    public PlayerActions @Player => new PlayerActions(this);

    // Boat
    private readonly InputActionMap m_Boat;
    private readonly InputAction m_Boat_Steer;
    private readonly InputAction m_Boat_Throttle;
    private readonly InputAction m_Boat_Headlight;

    /// <summary>
    /// Same shape as PlayerActions, for the Boat map; its Steer and Throttle are Value actions,
    /// read as numbers rather than pressed.
    /// </summary>
    public struct BoatActions
    {
        private @PlayerInput m_Wrapper;

        public BoatActions(@PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction @Steer => m_Wrapper.m_Boat_Steer;
        public InputAction @Throttle => m_Wrapper.m_Boat_Throttle;
        public InputAction @Headlight => m_Wrapper.m_Boat_Headlight;
        public InputActionMap Get() => m_Wrapper.m_Boat;
        public void Enable() => Get().Enable();
        public void Disable() => Get().Disable();
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(BoatActions set) => set.Get();
    }

    public BoatActions @Boat => new BoatActions(this);

    // Global
    private readonly InputActionMap m_Global;

    /// <summary>
    /// The Global map has no actions, so this view offers only the map and its enable state.
    /// </summary>
    public struct GlobalActions
    {
        private @PlayerInput m_Wrapper;

        public GlobalActions(@PlayerInput wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputActionMap Get() => m_Wrapper.m_Global;
        public void Enable() => Get().Enable();
        public void Disable() => Get().Disable();
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(GlobalActions set) => set.Get();
    }

    public GlobalActions @Global => new GlobalActions(this);
}
