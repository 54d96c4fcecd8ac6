/*
 * Attribute that can be placed only on methods; it carries no data, so only its presence can be
 * checked.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class BindableMethodAttribute : Attribute
{

	public BindableMethodAttribute()
	{

	}




}
