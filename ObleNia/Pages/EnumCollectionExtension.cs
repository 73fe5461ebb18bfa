/*
 * A XAML markup extension that, when EnumType is set, supplies a list of that enum's values as
 * objects for binding in markup, and null when it is not.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using LdapSynchronizationEngine;

namespace ObleNia.Pages
{
  public class EnumCollectionExtension : MarkupExtension
  {
    public Type EnumType { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      if (EnumType != null)
      {
        return CreateEnumValueList(EnumType);
      }
      return null;
    }

    private List<object> CreateEnumValueList(Type enumType)
    {
      // Each name is parsed back to its value, so an enum with two names for one value yields that
      // value twice.
      return Enum.GetNames(enumType).Select(name => Enum.Parse(enumType, name)).ToList();
    }
  }
}
