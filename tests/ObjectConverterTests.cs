/*
 * Checks how ObjectConverter exposes an object's members and a list's items as property
 * descriptors, and how it writes values as display strings. The nested Sample class supplies a
 * member of each kind the converter treats differently: writable, ReadOnly-marked, non-browsable,
 * getter-only, and public fields. The field descriptor and the index-based property descriptor are
 * also used directly on Sample's fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.ObjectModel.DataProcessing;
using Xunit;

namespace System.ObjectModel.DataProcessing.Tests
{
    public class ObjectConverterTests
    {
        public class Sample
        {
            public string Name { get; set; }

            [ReadOnly(true)]
            public int Count { get; set; }

            [Browsable(false)]
            public string Hidden { get; set; }

            public string Computed { get { return "c"; } }

            /// <summary>
            /// Public fields are not listed by GetProperties; they are reached through
            /// ObjectFieldDescriptor instead.
            /// </summary>
            public List<int> Items;

            public readonly int Fixed = 3;
        }

        [Fact]
        public void PropertiesOfAnObjectLeaveHiddenMembersOut()
        {
            var sample = new Sample { Name = "n", Count = 3 };
            var properties = new ObjectConverter().GetProperties(sample);

            // Hidden is left out by Browsable(false), the fields Items and Fixed are not listed,
            // and declaration order is kept.
            Assert.Equal(new[] { "Name", "Count", "Computed" }, properties.Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.Equal("n", properties["Name"].GetValue(sample));
            Assert.False(properties["Name"].IsReadOnly);
            // Count is read-only through its ReadOnly(true) attribute, Computed because it has no
            // setter.
            Assert.True(properties["Count"].IsReadOnly);
            Assert.True(properties["Computed"].IsReadOnly);
            properties["Name"].SetValue(sample, "m");
            Assert.Equal("m", sample.Name);
        }

        [Fact]
        public void PropertiesOfAListAreItsItemsInOrder()
        {
            var list = Enumerable.Range(0, 12).Select(i => "v" + i).ToList();
            var properties = new ObjectConverter().GetProperties(list);

            // With twelve items, a sort by name would put [10] and [11] before [2], so this
            // sequence also checks that items keep their index order.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => "[" + i + "]"), properties.Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.Equal(list, properties.Cast<PropertyDescriptor>().Select(p => p.GetValue(list)));
            // Index holds the arguments passed on to the list indexer, here the single int 11.
            Assert.Equal(new object[] { 11 }, ((ObjectPropertyDescriptor)properties[11]).Index);
            properties[2].SetValue(list, "changed");
            Assert.Equal("changed", list[2]);
        }

        [Fact]
        public void ConvertToStringWritesNoneForNull()
        {
            var converter = new ObjectConverter();
            // Null is written as the placeholder "(none)"; other values get their invariant string
            // form, such as "True" for a bool.
            Assert.Equal("(none)", converter.ConvertTo(null, CultureInfo.InvariantCulture, null, typeof(string)));
            Assert.Equal("5", converter.ConvertTo(null, CultureInfo.InvariantCulture, 5, typeof(string)));
            Assert.Equal("True", converter.ConvertTo(null, CultureInfo.InvariantCulture, true, typeof(string)));
        }

        [Fact]
        public void FieldDescriptorReadsTheFieldAndItsItems()
        {
            var sample = new Sample { Items = new List<int> { 4, 5 } };
            var items = ObjectFieldDescriptor.Create(typeof(Sample).GetField("Items"));
            Assert.Equal(typeof(List<int>), items.MemberType);
            Assert.Same(sample.Items, items.GetValue(sample));
            // With index arguments the descriptor reads into the field's value, so index 1 of [4,
            // 5] gives 5.
            Assert.Equal(5, items.GetValue(sample, new object[] { 1 }));
            Assert.False(items.IsReadOnly);
            // A readonly field gives a read-only descriptor.
            Assert.True(ObjectFieldDescriptor.Create(typeof(Sample).GetField("Fixed")).IsReadOnly);
            Assert.Equal(3, ObjectFieldDescriptor.Create(typeof(Sample).GetField("Fixed")).GetValue<int>(sample));
            Assert.Throws<ArgumentNullException>(() => ObjectFieldDescriptor.Create(null));

            // A property descriptor over the field descriptor with index 1 reads sample.Items[1],
            // the same 5 as the indexed read above.
            var second = new ObjectPropertyDescriptor(items, new Attribute[0], "[1]", 1);
            Assert.Equal(5, second.GetValue(sample));
        }
    }
}
