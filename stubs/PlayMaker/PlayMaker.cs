// Stand-in for PlayMaker (HutongGames.PlayMaker): runs a state machine whose graph is data, the
// machine's "graph" value (a Resources path). A state runs its actions in order; an action's event
// (Fsm.Event) or the state's actions all finished ("FINISHED") take the transition of that name,
// from the state or from the graph's global transitions. An action's fields come from the data:
// an FsmEvent by its name, an engine object by its Resources path, anything else as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace HutongGames.PlayMaker
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category)
        {
        }
    }

    public sealed class FsmEvent
    {
        private FsmEvent(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static FsmEvent GetFsmEvent(string name)
        {
            // Each call makes a new FsmEvent, so two events of one name are never the same object,
            // and only Name counts, as Event(FsmEvent) passes it on. PlayMaker instead keeps one
            // shared event per name.
            return name == null ? null : new FsmEvent(name);
        }
    }

    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; internal set; }

        public GameObject Owner
        {
            get { return Fsm.Owner.gameObject; }
        }

        public bool Finished { get; private set; }

        internal void Reset()
        {
            Finished = false;
        }

        public virtual void OnEnter()
        {
        }

        public void Finish()
        {
            Finished = true;
            Fsm.ActionFinished(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Fsm.Owner.StartCoroutine(routine);
        }
    }

    public sealed class Fsm
    {
        private sealed class State
        {
            public string Name;
            public List<FsmStateAction> Actions = new List<FsmStateAction>();
            public Dictionary<string, string> Transitions = new Dictionary<string, string>();
        }

        private readonly Dictionary<string, State> m_states = new Dictionary<string, State>();
        private readonly Dictionary<string, string> m_globalTransitions = new Dictionary<string, string>();
        private State m_active;
        private string m_pendingEvent;
        private bool m_entering;

        internal Fsm(PlayMakerFSM owner, JObject graph)
        {
            Owner = owner;
            Name = (string)graph["name"] ?? owner.name;
            foreach (JObject stateData in graph["states"] ?? new JArray())
            {
                var state = new State { Name = (string)stateData["name"] };
                foreach (JObject actionData in stateData["actions"] ?? new JArray())
                {
                    state.Actions.Add(MakeAction(actionData));
                }
                foreach (JProperty transition in ((JObject)stateData["transitions"])?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    state.Transitions[transition.Name] = (string)transition.Value;
                }
                m_states[state.Name] = state;
            }
            foreach (JProperty transition in ((JObject)graph["globalTransitions"])?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                m_globalTransitions[transition.Name] = (string)transition.Value;
            }
            StartState = (string)graph["startState"];
        }

        public PlayMakerFSM Owner { get; }

        public string Name { get; }

        internal string StartState { get; }

        public string ActiveStateName
        {
            get { return m_active == null ? null : m_active.Name; }
        }

        private FsmStateAction MakeAction(JObject data)
        {
            // Action types are looked up by full name in the game assembly, and an unknown type
            // throws. A data key with no matching field is logged and skipped. PlayMaker restores
            // its actions from its own saved data instead.
            Type type = Player.GameAssembly.GetType((string)data["type"], true);
            var action = (FsmStateAction)Activator.CreateInstance(type);
            action.Fsm = this;
            foreach (JProperty property in data.Properties().Where(p => p.Name != "type"))
            {
                FieldInfo field = type.GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null)
                {
                    Debug.LogError("FSM " + Owner.name + ": " + type.Name + " has no field " + property.Name);
                    continue;
                }
                field.SetValue(action, field.FieldType == typeof(FsmEvent) ? FsmEvent.GetFsmEvent((string)property.Value)
                    : typeof(Object).IsAssignableFrom(field.FieldType) ? Resources.Load((string)property.Value, field.FieldType)
                    : property.Value.ToObject(field.FieldType));
            }
            return action;
        }

        /// <summary>A machine without states (no graph) does nothing.</summary>
        internal void Start()
        {
            if (StartState != null)
            {
                EnterState(StartState);
            }
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null)
            {
                Event(fsmEvent.Name);
            }
        }

        public void Event(string eventName)
        {
            if (m_entering)
            {
                m_pendingEvent = eventName;
                return;
            }
            string target;
            if ((m_active != null && m_active.Transitions.TryGetValue(eventName, out target)) || m_globalTransitions.TryGetValue(eventName, out target))
            {
                EnterState(target);
            }
        }

        internal void ActionFinished(FsmStateAction action)
        {
            if (m_active != null && m_active.Actions.Contains(action) && m_active.Actions.All(a => a.Finished))
            {
                Event("FINISHED");
            }
        }

        private void EnterState(string stateName)
        {
            State state;
            if (stateName == null || !m_states.TryGetValue(stateName, out state))
            {
                Debug.LogError("FSM " + Owner.name + " has no state " + stateName);
                return;
            }
            m_active = state;
            state.Actions.ForEach(a => a.Reset());
            m_entering = true;
            m_pendingEvent = null;
            foreach (FsmStateAction action in state.Actions)
            {
                action.OnEnter();
                if (m_pendingEvent != null || m_active != state)
                {
                    break;
                }
            }
            m_entering = false;
            if (m_active == state && (m_pendingEvent != null || state.Actions.All(a => a.Finished)))
            {
                Event(m_pendingEvent ?? "FINISHED");
            }
        }
    }
}

/// <summary>The component that holds a state machine; it starts when the object starts.</summary>
public class PlayMakerFSM : MonoBehaviour
{
    public static readonly List<PlayMakerFSM> FsmList = new List<PlayMakerFSM>();

    [SerializeField] private string m_graph;

    private Fsm m_fsm;

    public Fsm Fsm
    {
        get
        {
            if (m_fsm == null)
            {
                TextAsset graph = Resources.Load<TextAsset>(m_graph);
                // A graph missing from Resources gives a machine with no states. Start leaves that
                // machine idle, and it ignores every event. A real PlayMakerFSM carries its
                // machine in its own serialized data.
                m_fsm = new Fsm(this, graph == null ? new JObject() : JObject.Parse(graph.text));
            }
            return m_fsm;
        }
    }

    public string FsmName
    {
        get { return Fsm.Name; }
    }

    private void OnEnable()
    {
        FsmList.Add(this);
    }

    private void OnDisable()
    {
        FsmList.Remove(this);
    }

    private void Start()
    {
        Fsm.Start();
    }

    public void SendEvent(string eventName)
    {
        Fsm.Event(eventName);
    }
}
