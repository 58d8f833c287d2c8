// A plain stand-in for the Input System's action maps and action asset, read from the .inputactions JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        bool Contains(InputAction action);

        void Enable();

        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }

    public sealed class InputActionMap : IInputActionCollection2
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
            id = Guid.NewGuid();
        }

        public string name { get; }

        public Guid id { get; internal set; }

        public InputActionAsset asset { get; internal set; }

        public IReadOnlyList<InputAction> actions => actionList;

        public bool enabled => actionList.Any(a => a.enabled);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = actionList.Find(a => Matches(a.name, a.id, actionNameOrId));
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'");
            }
            return found;
        }

        public bool Contains(InputAction action) => actionList.Contains(action);

        public void Enable() => actionList.ForEach(a => a.Enable());

        public void Disable() => actionList.ForEach(a => a.Disable());

        public IEnumerator<InputAction> GetEnumerator() => actionList.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // Names match regardless of case, as the Input System matches them; ids match with or without braces.
        internal static bool Matches(string name, Guid id, string nameOrId)
        {
            return string.Equals(name, nameOrId, StringComparison.OrdinalIgnoreCase)
                || (Guid.TryParse(nameOrId, out Guid parsed) && parsed == id);
        }
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;

        // Reads the maps, their actions (name, type, id) and bindings from the JSON an .inputactions file holds.
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                asset.name = Read(root, "name");
                // Control schemes in the JSON are ignored here; the Input System reads them into
                // the asset's controlSchemes.
                foreach (JsonElement mapJson in root.GetProperty("maps").EnumerateArray())
                {
                    var map = new InputActionMap(Read(mapJson, "name")) { asset = asset };
                    map.id = ReadId(mapJson, map.id);
                    foreach (JsonElement actionJson in mapJson.GetProperty("actions").EnumerateArray())
                    {
                        // Only Value and Button parse here; an action typed PassThrough, which the
                        // Input System loads, makes Enum.Parse throw.
                        var type = (InputActionType)Enum.Parse(typeof(InputActionType), Read(actionJson, "type"));
                        var action = new InputAction(Read(actionJson, "name"), type) { actionMap = map };
                        action.id = ReadId(actionJson, action.id);
                        map.actionList.Add(action);
                    }
                    foreach (JsonElement bindingJson in mapJson.GetProperty("bindings").EnumerateArray())
                    {
                        // Only these five fields are read; the groups, interactions and processors
                        // a binding may carry, which the Input System keeps, are dropped.
                        var binding = new InputBinding
                        {
                            name = Read(bindingJson, "name"),
                            path = Read(bindingJson, "path"),
                            action = Read(bindingJson, "action"),
                            isComposite = bindingJson.TryGetProperty("isComposite", out JsonElement c) && c.GetBoolean(),
                            isPartOfComposite = bindingJson.TryGetProperty("isPartOfComposite", out JsonElement p) && p.GetBoolean()
                        };
                        // A binding that names no action of its map throws ArgumentException here,
                        // where the Input System still loads the binding.
                        map.FindAction(binding.action, true).bindingList.Add(binding);
                    }
                    asset.maps.Add(map);
                }
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap found = maps.Find(m => InputActionMap.Matches(m.name, m.id, nameOrId));
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action map '" + nameOrId + "' in asset '" + name + "'");
            }
            return found;
        }

        // Takes "Map/Action" or an action name or id looked up in every map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction found = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in asset '" + name + "'");
            }
            return found;
        }

        public bool Contains(InputAction action) => maps.Any(m => m.Contains(action));

        public void Enable() => maps.ForEach(m => m.Enable());

        public void Disable() => maps.ForEach(m => m.Disable());

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actionList).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static string Read(JsonElement element, string property)
        {
            return element.TryGetProperty(property, out JsonElement value) ? value.GetString() : "";
        }

        private static Guid ReadId(JsonElement element, Guid fallback)
        {
            return Guid.TryParse(Read(element, "id"), out Guid id) ? id : fallback;
        }
    }
}
