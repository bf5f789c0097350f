// Stand-in for Android.Views.InputMethods.ImeAction: the action key of the soft keyboard.
namespace Android.Views.InputMethods
{
	public enum ImeAction
	{
		Next = 5,
		Done = 6
	}
}
