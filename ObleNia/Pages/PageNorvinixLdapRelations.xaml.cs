/*
 * A wizard page that edits the list of Norvinix group to LDAP relations and the LDAP fields
 * mapping. Relations are added one at a time or in batches through dialogs, and a group name
 * already in the list is rejected, ignoring case. Every add, delete or config load rechecks
 * whether the wizard may go on, which requires at least one relation. ValidateAndSet passes the
 * relations and the current mapping to Engine.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LdapSynchronizationEngine;
using ObleNia.Controls;
using ObleNia.Dialogs;

namespace ObleNia.Pages
{
  public partial class PageNorvinixLdapRelations : UserControl, IConfigApplier
  {
    public static readonly DependencyProperty SpinnerProperty = DependencyProperty.Register("Spinner", typeof(Spinner), typeof(PageNorvinixLdapRelations), new PropertyMetadata(null)); public Spinner Spinner
    {
      get { return (Spinner)GetValue(SpinnerProperty); }
      set { SetValue(SpinnerProperty, value); }
    }

    /// <summary>
    /// Set by ApplyConfig or the mapping dialog and sent to the engine by ValidateAndSet; null
    /// until one of those runs.
    /// </summary>
    private LdapFieldsMapping mapping;

    public PageNorvinixLdapRelations()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Compares group names ignoring case, so "Admins" is rejected when "admins" is listed. A
    /// message box names the rejected group.
    /// </summary>
    private bool ValidateAddedItem(NorvinixLdapRelation relation)
    {
      foreach (var item in norvinixLdapRelations.Items)
      {
        if (((NorvinixLdapRelation) item).NorvinixGroupName.Equals(relation.NorvinixGroupName,
          StringComparison.InvariantCultureIgnoreCase))
        {
          System.Windows.MessageBox.Show("Norvinix group '" + relation.NorvinixGroupName + "' already in use", "Error", MessageBoxButton.OK,
            MessageBoxImage.Stop);
          return false;
        }
      }
      return true;
    }

    private void ShowAddDialog()
    {
      // A null result adds nothing, but the Next check still runs.
      var relation = AddNorvinixLdapRelation.ShowDialog(Window.GetWindow(this));
      if (relation != null)
      {
        if (ValidateAddedItem(relation))
        {
          norvinixLdapRelations.Items.Add(relation);
        }
      }
      CheckNextPage();
    }

    private void AddNorvinixLdapRelationBtn_OnClick(object sender, RoutedEventArgs e)
    {
      ShowAddDialog();
    }

    private void CheckNextPage()
    {
      (this.Parent as Xceed.Wpf.Toolkit.WizardPage).CanSelectNextPage = norvinixLdapRelations.Items.Count > 0;
    }

    private void DelNorvinixLdapRelationBtn_OnClick(object sender, RoutedEventArgs e)
    {
      // Selected items are copied into a list first, so removing them does not change
      // SelectedItems while it is being enumerated.
      var selected = norvinixLdapRelations.SelectedItems.Cast<NorvinixLdapRelation>().ToList();
      selected.ForEach(c => norvinixLdapRelations.Items.Remove(c));
      CheckNextPage();
    }

    /// <summary>
    /// With no relations it returns false and leaves the engine untouched; otherwise it sets the
    /// relations, then the mapping.
    /// </summary>
    public bool ValidateAndSet()
    {
      var relations = new List<NorvinixLdapRelation>();
      foreach (var rel in norvinixLdapRelations.Items)
      {
        relations.Add((NorvinixLdapRelation) rel);
      }
      if (relations.Any())
      {
        Engine.Instance.SetRelations(relations.ToArray());
        Engine.Instance.SetMapping(mapping);
        return true;
      }
      return false;
    }

    public void Refresh()
    {
    }

    private void NorvinixLdapRelations_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      delNorvinixLdapRelationBtn.IsEnabled = (norvinixLdapRelations.SelectedItems != null &&
                                          norvinixLdapRelations.SelectedItems.Count > 0);
    }

    private void AddNorvinixLdapMultipleRelationsBtn_OnClick(object sender, RoutedEventArgs e)
    {
      var relations = AddNorvinixLdapMultipleRelations.ShowDialog(Window.GetWindow(this));
      if (relations != null)
      {
        // Stops at the first duplicate: for [A, B(dup), C] only A is added. Items already added
        // from the batch count as duplicates for later ones.
        foreach (var rel in relations)
        {
          if (!ValidateAddedItem(rel))
          {
            break;
          }
          norvinixLdapRelations.Items.Add(rel);
        }
      }
      CheckNextPage();
    }

    public void ApplyConfig(EngineConfig config)
    {
      if (config == null)
      {
        throw new ArgumentNullException("config");
      }
      // Replaces all current relations, and config.NorvinixLdapRelations must not be null.
      norvinixLdapRelations.Items.Clear();
      config.NorvinixLdapRelations.ForEach(c => norvinixLdapRelations.Items.Add(c));
      // The mapping is replaced even when the config holds null.
      mapping = config.Mapping;
      CheckNextPage();
    }

    private void ConfigMappingBtn_OnClick(object sender, RoutedEventArgs e)
    {
      // A null result from the dialog keeps the previous mapping.
      var mapping = LdapAttributesMapping.ShowDialog(Window.GetWindow(this), this.mapping);
      if (mapping != null)
      {
        this.mapping = mapping;
      }
    }
  }
}
