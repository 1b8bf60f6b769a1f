/// <summary>
/// Kinds of reflected item, including combined kinds such as MethodAndCollection and
/// InstanceOrClass.
/// </summary>
public enum ReflectionItemType
{
	NULL,
	INSTANCE,
	CLASS,
	METHOD,
	COLLECTION,
	MethodAndCollection,
	PRIMITIVEINSTANCE,
	InstanceOrClass
}
