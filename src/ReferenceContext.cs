/*
 * Starts the chain at a component set directly in the targetContext field.
 */
using UnityEngine;

public class ReferenceContext : DataContext
{
    public MonoBehaviour targetContext;

	public override Component GetCurrentContext()
	{
		return targetContext;
	}
}
