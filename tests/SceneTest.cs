using System;
using System.Collections.Generic;
using RenraTo;
using UnityEngine;
using Xunit;

// Engine state is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each starts from an empty scene and records what is logged. Builds FSM
/// models and scene objects as a host would, and runs frames.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly List<string> errors = new List<string>(), warnings = new List<string>(), logs = new List<string>();

    protected SceneTest()
    {
        Engine.Reset();
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception) errors.Add(condition);
        else if (type == LogType.Warning) warnings.Add(condition);
        else logs.Add(condition);
    }

    protected static void Frames(int count = 1, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
    }

    protected static FSMNode Node(string name, bool isDefault = false, params FSMContainer[] containers)
    {
        var node = ScriptableObject.CreateInstance<FSMNode>();
        node.name = name;
        node.isDefault = isDefault;
        node.containers.AddRange(containers.Length > 0 ? containers : new[] { Container("") });
        return node;
    }

    protected static FSMContainer Container(string name, params FSMNode[] nodes)
    {
        var container = ScriptableObject.CreateInstance<FSMContainer>();
        container.name = name;
        container.nodes.AddRange(nodes);
        return container;
    }

    protected static GameObject Child(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>An inactive root with an FSM over the given nodes; activate it to start.</summary>
    protected static FSM NewFSM(string name, params FSMNode[] nodes)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        var fsm = root.AddComponent<FSM>();
        fsm.rootContainer = ScriptableObject.CreateInstance<FSMRootContainer>();
        fsm.rootContainer.nodes.AddRange(nodes);
        return fsm;
    }

    /// <summary>A page object under the FSM shown while the node is active.</summary>
    protected static GameObject Page(FSM fsm, FSMNode node)
    {
        var page = Child(node.name, fsm.gameObject);
        page.AddComponent<FSMSetActiveNodeBinding>().source = node;
        return page;
    }

    /// <summary>Adds a binding reading the given Bindable member of the model.</summary>
    protected static T Bind<T>(GameObject go, MonoBehaviour model, string member) where T : DataBindingBase
    {
        var binding = go.AddComponent<T>();
        binding.dataContext = new ReferenceContext { targetContext = model };
        if (member != null) binding.bindingSteps.Add(new MemberReflectionBindingStep { memberName = member });
        return binding;
    }
}
