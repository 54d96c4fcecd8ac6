/*
 * Picks, among FSMPage components on the binding's object and its parents, the first whose full
 * type name equals pageName and from which the binding's chain resolves without error. It returns
 * null when no page matches.
 */
using UnityEngine;

public class PageDataContext : DataContext
{
    public string pageName;

    public override Component GetCurrentContext()
    {
        var pages = GetAllContexts();

        foreach(var p in pages)
        {
            if (p.GetType().GetFullName().Equals(pageName))
            {
                // Several pages of the same type are told apart by whether the steps resolve from
                // them.
                if (binding.IdentifyCurrentContext(p))
                {
                    return p;
                }
            }
        }

        return null;
    }

    public FSMPage[] GetAllContexts()
    {
        // Before Init there is no binding, so no pages are found.
        if (binding == null)
            return new FSMPage[0];

        return (binding.gameObject.GetComponentsInParent<FSMPage>(true));
    }

}
