// Stand-in for Android.Runtime.ResourceDesignerAttribute: names the app's generated Resource class,
// which LayoutInflater and Resources use to map resource names and ids both ways.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string aFullName)
		{
			FullName = aFullName;
		}

		public string FullName { get; }
		public bool IsApplication { get; set; }
	}
}
