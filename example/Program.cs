// The start: does the host's part (Unity's, in a game) for a small menu scene built in code.
using System;
using System.Collections.Generic;
using RenraTo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The scene's model: the values the UI shows and the methods its buttons call.</summary>
public class MenuModel : MonoBehaviour
{
    /// <summary>
    /// The binding steps at 62 and 69 find these fields by the names "title" and "sound", so
    /// renaming a field means changing those strings too.
    /// </summary>
    public Bindable<string> title = new Bindable<string>("Welcome");
    public Bindable<bool> sound = new Bindable<bool>(true);
    public FSM fsm;
    public FSMNode menu, options;

    /// <summary>
    /// The Next and Back buttons reach these two methods by their names, "GoToOptions" and "Back",
    /// which are set at 64 and 71.
    /// </summary>
    public void GoToOptions() { options.TraverseHereNonPersistent(fsm); }
    public void Back() { menu.TraverseHereNonPersistent(fsm); }
}

public static class Program
{
    /// <summary>
    /// Each node gets one fresh FSMContainer. The flag marks the node as the default, and only Menu
    /// passes true.
    /// </summary>
    static FSMNode Node(string name, bool isDefault)
    {
        var node = ScriptableObject.CreateInstance<FSMNode>();
        node.name = name;
        node.isDefault = isDefault;
        node.containers.Add(ScriptableObject.CreateInstance<FSMContainer>());
        return node;
    }

    static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale instead of its world
        // ones.
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// The data context points every binding at the model. A null member adds no binding step,
    /// which is how the two buttons are built, since they name their method on methodBinding
    /// instead.
    /// </summary>
    static T Bind<T>(GameObject go, MenuModel model, string member) where T : DataBindingBase
    {
        var binding = go.AddComponent<T>();
        binding.dataContext = new ReferenceContext { targetContext = model };
        if (member != null) binding.bindingSteps.Add(new MemberReflectionBindingStep { memberName = member });
        return binding;
    }

    public static void Main()
    {
        var root = new GameObject("Menu Scene");
        // While the root is inactive, Unity holds back Awake and OnEnable of the components added
        // below. Their fields (fsm, nodes, rootContainer, sources, bindings) are therefore all set
        // by the time those run at 73.
        root.SetActive(false);
        var fsm = root.AddComponent<FSM>();
        var model = root.AddComponent<MenuModel>();
        model.fsm = fsm;
        model.menu = Node("Menu", true);
        model.options = Node("Options", false);
        fsm.rootContainer = ScriptableObject.CreateInstance<FSMRootContainer>();
        fsm.rootContainer.nodes.AddRange(new[] { model.menu, model.options });

        var menuPage = Child("Menu", root.transform);
        menuPage.AddComponent<FSMSetActiveNodeBinding>().source = model.menu;
        var title = Child("Title", menuPage.transform);
        Bind<TextBinding>(title, model, "title");
        var next = Child("Next", menuPage.transform);
        Bind<ButtonBinding>(next, model, null).methodBinding.methodName = "GoToOptions";

        var optionsPage = Child("Options", root.transform);
        optionsPage.AddComponent<FSMSetActiveNodeBinding>().source = model.options;
        var sound = Child("Sound", optionsPage.transform);
        Bind<ToggleBinding>(sound, model, "sound");
        var back = Child("Back", optionsPage.transform);
        Bind<ButtonBinding>(back, model, null).methodBinding.methodName = "Back";

        root.SetActive(true);
        // Each change is followed by Engine.Run before Show. The printed state is then what the
        // scene holds after that run.
        Engine.Run(0.2f);
        Show("Started", menuPage, optionsPage, title, sound, model);

        // The model is changed from code, not through the UI.
        model.title.value = "Hello again";
        Engine.Run(0.2f);
        Show("Title changed", menuPage, optionsPage, title, sound, model);

        // Invoking onClick runs the button's listeners directly, without any pointer events.
        next.GetComponent<Button>().onClick.Invoke();
        Engine.Run(0.2f);
        Show("Pressed Next", menuPage, optionsPage, title, sound, model);

        // Show prints both the toggle and model.sound.value, so the line shows whether the two
        // agree.
        sound.GetComponent<Toggle>().isOn = false;
        Engine.Run(0.2f);
        Show("Toggled sound", menuPage, optionsPage, title, sound, model);

        Engine.Run(1f);
        back.GetComponent<Button>().onClick.Invoke();
        Engine.Run(0.2f);
        Show("Pressed Back", menuPage, optionsPage, title, sound, model);
        Engine.Quit();
    }

    static void Show(string step, GameObject menuPage, GameObject optionsPage, GameObject title, GameObject sound, MenuModel model)
    {
        // Menu is checked first, so if both pages are active only Menu is reported. If neither is
        // active, "no page shown" is printed.
        if (menuPage.activeSelf)
            Console.WriteLine(step + ": page Menu shows title \"" + title.GetComponent<Text>().text + "\"");
        else if (optionsPage.activeSelf)
            Console.WriteLine(step + ": page Options shows sound toggle " + (sound.GetComponent<Toggle>().isOn ? "on" : "off") + " (model: " + model.sound.value + ")");
        else
            Console.WriteLine(step + ": no page shown");
    }
}
