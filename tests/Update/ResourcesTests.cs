/*
 * Checks the Update resources against their designer classes. Every public static string property
 * of Strings must return non-empty text. Every bitmap property of Images must have a key in the
 * embedded Images.resources stream, which is enumerated with DeserializingResourceReader.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources.Extensions;
using Brirodor.MobileControl2.Update.Resources;
using Xunit;

namespace Brirodor.Tests.Update
{
    public class ResourcesTests
    {
        [Fact]
        public void StringsHoldEveryTextThatTheDesignerClassReads()
        {
            Assert.Equal("Please connect {0}.", Strings.ConnectYourDevice);
            foreach (PropertyInfo property in typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string)))
            {
                Assert.False(string.IsNullOrEmpty((string)property.GetValue(null)), property.Name);
            }
        }

        [Fact]
        public void ImagesHoldEveryBitmapThatTheDesignerClassReads()
        {
            string[] names = typeof(Images).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType.Name == "Bitmap")
                .Select(p => p.Name)
                .ToArray();
            // Exactly four bitmap properties are expected. The type is matched by name, so the
            // test needs no reference to the drawing types.
            Assert.Equal(4, names.Length);

            using (var reader = new DeserializingResourceReader(typeof(Images).Assembly
                .GetManifestResourceStream("Brirodor.MobileControl2.Update.Resources.Images.resources")))
            {
                // Only the keys are read: making the bitmaps needs GDI+.
                var keys = new List<string>();
                IDictionaryEnumerator entries = reader.GetEnumerator();
                while (entries.MoveNext())
                {
                    keys.Add((string)entries.Key);
                }
                // The key set is the superset, so each property name must have a key while extra
                // keys in the stream are allowed.
                Assert.Subset(new HashSet<string>(keys), new HashSet<string>(names));
            }
        }
    }
}
