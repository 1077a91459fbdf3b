using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using EVLENO.UI.Form;
using EVLENO.XSD;
using Xunit;

public class WizardFormTests
{
    private static WizardForm NewWizard()
    {
        var repository = new SchemaRepository();
        repository.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bug.xsd"), "urn:test:bug");
        // The wizard gets a serialized empty TemplateConfig, so it starts with no sections.
        var config = new XDocument();
        using (var writer = config.CreateWriter())
        {
            new XmlSerializer(typeof(TemplateConfig)).Serialize(writer, new TemplateConfig());
        }

        // Ordinal comparison keeps the order of the element lists independent of the test
        // machine's culture.
        var form = new WizardForm(repository["urn:test:bug"], Comparer<Element>.Create((a, b) => string.CompareOrdinal(a.Name, b.Name)), config);
        // Showing the form and pumping messages creates its handles and runs its load handling
        // before controls are looked up.
        form.Show();
        Application.DoEvents();
        return form;
    }

    private static T Find<T>(Control root, string name) where T : Control
    {
        // Children are searched at all depths. Single throws if the name is missing or used twice.
        return (T)root.Controls.Find(name, true).Single();
    }

    private static void ClickTool(Control root, string name)
    {
        // Toolbar buttons are ToolStripItems, not Controls, so they can only be reached through
        // the strip's Items by name.
        Find<ToolStrip>(root, "toolStripIcons").Items[name].PerformClick();
    }

    /// <summary>Runs the action, closing each message box it opens; returns how many it opened.</summary>
    private static int ClosingMessageBoxes(Form wizard, Action action)
    {
        var closed = 0;
        // This is a WinForms timer, so it ticks on the UI thread. It can only run while the action
        // sits in a message box's modal loop.
        using (var timer = new Timer { Interval = 50 })
        {
            timer.Tick += (sender, e) =>
            {
                // Every visible form other than the wizard is taken to be a message box. The list
                // is copied before closing, because closing changes OpenForms.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != wizard && f.Visible).ToList())
                {
                    box.Close();
                    closed++;
                }
            };
            timer.Start();
            // The action blocks until its message box is closed. The timer is disposed, and so
            // stopped, once the action returns.
            action();
        }

        return closed;
    }

    [Fact]
    public void WalksFromANewSectionThroughItsTypeAndFieldToApply()
    {
        using (var form = NewWizard())
        {
            ClickTool(form, "btnNewSibling");
            Find<ComboBox>(form, "cmbWorkitemType").SelectedIndex = 1;
            var available = Find<ListBox>(form, "listAvailableFields");
            // FindIndex gives -1 if Title is missing, and SetSelected then throws, so the test
            // cannot pass without the field.
            available.SetSelected(available.Items.Cast<Element>().ToList().FindIndex(e => e.Name == "Title"), true);
            Find<Button>(form, "btnSelectField").PerformClick();
            Find<Button>(form, "btnApply").PerformClick();

            // Apply closes the wizard with DialogResult.Yes, which is what a caller would take as
            // acceptance.
            Assert.Equal(DialogResult.Yes, form.DialogResult);
            var template = Assert.Single(form.TemplateConfig.Templates);
            Assert.Equal("Bug", template.ComplexType);
            Assert.Equal(new[] { "Title" }, template.Fields.Select(f => f.ElementName));
            Assert.Contains("Title", form.WizardXDocument.ToString());
        }
    }

    [Fact]
    public void RefusesANewSectionWhileTheCurrentOneHasNoWorkItemType()
    {
        using (var form = NewWizard())
        {
            // The first click adds a section with no work item type chosen.
            ClickTool(form, "btnNewSibling");

            // The second click must be refused with exactly one message box, and must add no
            // section.
            var messages = ClosingMessageBoxes(form, () => ClickTool(form, "btnNewSibling"));

            Assert.Equal(1, messages);
            Assert.Single(form.TemplateConfig.Templates);
            Assert.NotEqual(DialogResult.Yes, form.DialogResult);
        }
    }

    [Fact]
    public void EditsTheDefaultValueOfAFieldOfATypeWhoseAppInfoDiffersFromItsName()
    {
        using (var form = NewWizard())
        {
            ClickTool(form, "btnNewSibling");
            Find<ComboBox>(form, "cmbWorkitemType").SelectedIndex = 1;
            var available = Find<ListBox>(form, "listAvailableFields");
            available.SetSelected(available.Items.Cast<Element>().ToList().FindIndex(e => e.Name == "Title"), true);
            Find<Button>(form, "btnSelectField").PerformClick();
            var grid = Find<DataGridView>(form, "dgvSelectedFields");
            // The column is found by its header text, so the test does not depend on column order.
            grid.CurrentCell = grid.Rows[0].Cells[grid.Columns.Cast<DataGridViewColumn>().Single(c => c.HeaderText == "Default Value").Index];

            // The section stores the type's AppInfo "Bug"; the type's Name is "BugType".
            Assert.True(grid.BeginEdit(false));
        }
    }
}
