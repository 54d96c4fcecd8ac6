/*
 * Builds a two-node state machine with a menu page and an options page. It binds a text to a model
 * string and a button to a model method. It then checks that the menu first shows the model's
 * value, and that clicking the button makes options the visible page without logging errors.
 */
using RenraTo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ExampleTests : SceneTest
{
    public class Model : MonoBehaviour
    {
        public Bindable<string> title = new Bindable<string>("Welcome");
        public FSM fsm;
        public FSMNode options;

        public void GoToOptions() { options.TraverseHereNonPersistent(fsm); }
    }

    [Fact]
    public void MenuShowsModelValueAndButtonGoesToOptions()
    {
        var menu = Node("Menu", true);
        var options = Node("Options");
        var fsm = NewFSM("Scene", menu, options);
        var model = fsm.gameObject.AddComponent<Model>();
        model.fsm = fsm;
        model.options = options;
        var menuPage = Page(fsm, menu);
        var optionsPage = Page(fsm, options);
        var title = Child("Title", menuPage);
        Bind<TextBinding>(title, model, "title");
        var next = Child("Next", menuPage);
        Bind<ButtonBinding>(next, model, null).methodBinding.methodName = "GoToOptions";

        fsm.gameObject.SetActive(true);
        // Five frames let the FSM start and the bindings apply before anything is checked.
        Frames(5);
        Assert.True(menuPage.activeSelf);
        Assert.False(optionsPage.activeSelf);
        Assert.Equal("Welcome", title.GetComponent<Text>().text);

        next.GetComponent<Button>().onClick.Invoke();
        Frames(5);
        Assert.False(menuPage.activeSelf);
        Assert.True(optionsPage.activeSelf);
        Assert.Empty(errors);
    }
}
