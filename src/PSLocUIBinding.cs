/*
 * Registers with Loc on Start, applies the current language at once, and unregisters on destroy.
 */
using UnityEngine;

public abstract class PSLocUIBinding : PSMonoBehaviour, ILanguageChanged {

    public abstract void OnLanguageChanged();

    protected virtual void Start() {
        Loc.instance.InitializeUIBinding(this);
        OnLanguageChanged();
    }

    void OnDestroy(){
        Loc.instance.UninitializeUIBinding(this);
    }
}
