/*
 * Pairs a Color with a name string, and groups such pairs in a list type; ColorPalette is a
 * subclass of that list that adds nothing.
 */
namespace WelvaZo.Core
{
    public class ColorName
    {
        public Color Color;
        public string Name;

        public ColorName()
        {
            // The default is a colour with all-zero components and an empty name, so neither field
            // starts out null.
            this.Color = new Color(0, 0, 0);
            this.Name = "";
        }

        public ColorName(Color aColor, string aName)
        {
            this.Color = aColor;
            this.Name = aName;
        }
    }

    public class ColorNameList : ListEx<ColorName>
    {
        public ColorNameList()
        {
        }


        public ColorNameList(int aCapacity)
            : base(aCapacity)
        {
        }
    }

    public class ColorPalette : ColorNameList
    {
        public ColorPalette()
        {
        }
    }
}
