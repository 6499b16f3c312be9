/*
 * Tests a Category column type end to end through the site's HTML pages: each test fills in forms
 * through the shared SiteSession browser and checks the returned markup. AddColumn builds the post
 * for the new-column page. It first reads the page, because the category rows and the fill-in
 * colour box have generated ids that are part of the posted field names. The tests then reopen the
 * edit page, add items and read views, forms and scripts. Every test creates its own list under a
 * distinct name, since the fixture and its site are shared by the whole class.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    public class CategoryTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Form keys are these section prefixes plus the control's own name. The editor's sections
        /// nest under Main, so every key starts with it.
        /// </summary>
        private const string Settings = Main + "FieldEditor$ifsCategorySettings$";
        private const string Look = Main + "FieldEditor$ifsCategoryLookSettings$";
        private const string Validation = Main + "FieldEditor$ctl00$ifsColumnValidation$";
        private const string Convert = Main + "FieldEditor$ctl02$ctl02$";
        private readonly SiteSession _site;

        public CategoryTests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>
        /// Adds a Category column on the column page: its three categories named and coloured
        /// (Open red, Active green, Closed blue), edited in this format (0 drop-down, 1 radio buttons,
        /// 2 check boxes), with fill-in values in orange, the default category of this index (-1:
        /// none), and the editor's other settings as given (else its first choices).
        /// </summary>
        private string AddColumn(string list, string title, string format, int defaultCategory, params string[] settings)
        {
            // The page is fetched before anything is posted, because the ids of the category rows
            // and the fill-in colour box are read from its markup.
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.Category");
            // These are the defaults posted for every column. The settings appended at the end can
            // repeat these keys (the view formats, the tooltip), and the tests rely on the later
            // pair taking effect.
            List<string> fields = new List<string> { Main + "FieldTitle", title, Main + "FieldType", "CysaRix.Category", Main + "OkButton", "OK",
                Settings + "ifcEditFormat$rblEditFormat", format, Settings + "ifcFillIn$FillIn", "rbFillInYes",
                Settings + "ifcViewFormat$rblViewFormat", "0", Settings + "ifcViewFormat$rblViewFormatDisplayForm", "3",
                Settings + "ifcTooltip$Tooltip", "RadioTooltipAllCategopries", Look + "ifcCategoryLook$rblCategoryLook", "1" };
            string[] names = { "Open", "Active", "Closed" };
            string[] colors = { "FF0000", "00AA00", "0000FF" };
            // This captures the suffix of each category name box in page order, so ids[i] pairs
            // with names[i]. Fewer than three rows on the page would make ids[i] throw
            // ArgumentOutOfRangeException.
            MatchCollection ids = Regex.Matches(page, "ifcCategories\\$CatName_TXT_(\\w+)\"");
            for (int i = 0; i < names.Length; i++)
            {
                // The name and the colour of one row are posted under keys that end in that row's
                // id.
                fields.AddRange(new[] { Settings + "ifcCategories$CatName_TXT_" + ids[i].Groups[1].Value, names[i], Settings + "ifcCategories$CatColor_TXT_" + ids[i].Groups[1].Value, colors[i] });
            }
            // The fill-in colour box has its own generated id, read separately from the category
            // rows.
            fields.AddRange(new[] { Settings + "ifcFillIn$CatColor_TXT_" + Regex.Match(page, "ifcFillIn\\$CatColor_TXT_(\\w+)\"").Groups[1].Value, "FFA500" });
            if (defaultCategory >= 0)
            {
                // The default drop-down takes the row id rather than the name. For example,
                // defaultCategory 1 posts the id of the second row, Active.
                fields.AddRange(new[] { Settings + "ifcDefaultValue$dlistDefaultCategry", ids[defaultCategory].Groups[1].Value });
            }
            fields.AddRange(settings);
            // The result is the page the post lands on. That is the list settings page on success,
            // which the tests match by its column table, or the column page again with its error.
            return _site.Browser.Submit(page, fields.ToArray());
        }

        /// <summary>The id of the category row that shows this name on a column page.</summary>
        private static string CategoryId(string page, string name)
        {
            // Finds the name text box by its value and takes the id from its name attribute. This
            // depends on the rendered attribute order (value, maxlength, name), and the result is
            // empty when nothing matches.
            return Regex.Match(page, "value=\"" + name + "\" maxlength=\"128\" name=\"[^\"]*CatName_TXT_(\\w+)\"").Groups[1].Value;
        }

        [Fact]
        public void ColumnSettingsAreSavedOnTheColumnPageAndShownAgain()
        {
            string list = _site.CreateList("Issues");
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.Category");
            // The fresh page already calls the preview script with this colour, before AddColumn
            // posts its own colours.
            Assert.Contains("Category_RenderPreviewIndicator(\"FF0000\")", page);
            // Default index 1 selects Active. The extra pairs change the view formats and the
            // tooltip, which the column page must then save in place of AddColumn's defaults.
            page = AddColumn(list, "Status", "1", 1, Settings + "ifcDefaultValue$cbShowEmptyItem", "on",
                Settings + "ifcViewFormat$rblViewFormat", "1", Settings + "ifcViewFormat$rblViewFormatDisplayForm", "2",
                Settings + "ifcTooltip$Tooltip", "RadioTooltipOtherColumn", Settings + "ifcTooltip$ListTooltipColumns", "Title",
                Look + "ifcImageSize$TextImageWidth", "16", Look + "ifcAlignment$ListAlignment", "2");
            // Landing on the list settings page with Status typed as Category shows that the save
            // went through.
            Assert.Contains(">Status</a></td><td>Category</td>", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Status");
            // The lazy .*? binds the Closed name box to the first colour value after it, which is
            // its own row's colour box.
            Assert.Matches("value=\"Closed\" maxlength=\"128\" name=\"[^\"]*CatName_TXT_\\w+\".*?value=\"0000FF\"", page);
            Assert.Contains("value=\"FFA500\"", page);
            // The default is stored as a row id but shown by name, so the expected option is built
            // from the id that CategoryId reads back.
            Assert.Contains("<option selected=\"selected\" value=\"" + CategoryId(page, "Active") + "\">Active</option>", page);
            // Each fragment is the rendered markup of one saved choice, so the attribute order in
            // the HTML is part of the check.
            foreach (string chosen in new[] { "rblEditFormat\" value=\"1\" checked", "value=\"rbFillInYes\" checked", "cbShowEmptyItem\" checked",
                "rblViewFormat\" value=\"1\" checked", "rblViewFormatDisplayForm\" value=\"2\" checked", "value=\"RadioTooltipOtherColumn\" checked",
                "type=\"text\" value=\"16\"", "<option selected=\"selected\" value=\"2\">Right</option>" })
            {
                Assert.Contains(chosen, page);
            }
        }

        [Fact]
        public void TheColumnPageRefusesACategoryWithoutANameOnSubmit()
        {
            string page = _site.Get("_layouts/FldNew.aspx?List=" + _site.CreateList("Unnamed") + "&FieldType=CysaRix.Category");
            // Runs the page's submit hook with categoryindicator.js in a stubbed DOM. The only
            // category input holds a blank name, alert is routed to console.log, and
            // ValidatorOnSubmit always passes. The expected output is therefore the alert text
            // followed by false from the hook.
            Assert.Equal("Give each category a name.\nfalse", PageScripts.Run(
                "var alert = console.log, input = { id: 'CatName_TXT_1', value: ' ' }, document = { getElementsByName: n => n == 'CategoriesTableID' ? [{ value: 't' }] : [], getElementById: id => ({ getElementsByTagName: () => [input] }) };", _site.Get("_layouts/CysaRix.SiteColumns/categoryindicator.js"),
                Regex.Match(page, "window.WebForm_OnSubmit = function \\(\\) \\{[^}]*\\}").Value + "; window.ValidatorOnSubmit = () => true; console.log(window.WebForm_OnSubmit());"));
        }

        [Fact]
        public void ItemsTakeCategoriesInEachEditFormatAndShowThemWithTheirColours()
        {
            string list = _site.CreateList("Tickets");
            // One column is made in each edit format. Only Checks gets a default, index 1
            // (Active).
            AddColumn(list, "Radio", "1", -1);
            AddColumn(list, "Drop", "0", -1);
            AddColumn(list, "Checks", "2", 1);
            string settings = _site.Get("_layouts/listedit.aspx?List=" + list);
            // The check-box format is saved under the multiple-values type name.
            Assert.Contains(">Checks</a></td><td>Category (multiple values)</td>", settings);

            string form = _site.Get("Lists/Tickets/NewForm.aspx");
            Assert.Contains("onload='Category_RenderColorIndicator(\"\",this,\"0000FF\", null, null, \"1\");'/>&nbsp;Closed", form);
            Assert.Contains("Category_DropDownChange(this,", form);
            // Option 1 (Active) is ticked on the new form because it is the default of Checks.
            Assert.Contains("ff_Checks_MultiChoiceOption_1\" type=\"checkbox\" name=\"" + Main + "ff_Checks$MultiChoiceOption_1\" checked=\"checked\"", form);
            // Choice2 is read back as Closed in the view. DropDownButton makes the drop-down use
            // its list rather than fill-in. The default-ticked Active box is posted as null, and
            // the saved value ;#Open;#Later;# shows it left out while the fill-in Later is kept.
            string page = _site.AddItem("Lists/Tickets", Main + "ff_Title$ctl00$TextField", "First", Main + "ff_Radio$RadioButtons", "Choice2",
                Main + "ff_Drop$DropDownChoice", "Active", Main + "ff_Drop$FillInButton", "DropDownButton",
                Main + "ff_Checks$MultiChoiceOption_0", "on", Main + "ff_Checks$MultiChoiceOption_1", null, Main + "ff_Checks$FillInButton", "on", Main + "ff_Checks$FillInText", "Later");
            // The second item takes fill-in text on Radio and Drop, and posts nothing for Checks.
            page = _site.AddItem("Lists/Tickets", Main + "ff_Title$ctl00$TextField", "Second", Main + "ff_Radio$RadioButtons", "FillInButton",
                Main + "ff_Radio$FillInText", "Waiting", Main + "ff_Drop$FillInButton", "FillInButton", Main + "ff_Drop$FillInText", "Paused");
            // The view cells carry every name|colour pair separated by semicolons, plus the
            // fill-in colour, for the indicator script to read.
            string colours = "data-settings=\"Open|FF0000;Active|00AA00;Closed|0000FF\" data-fillin=\"FFA500\"";
            // Multiple values are stored with ;# around each value.
            Assert.Matches("DispForm.aspx\\?ID=1\">First</a>.*data-value=\"Closed\" " + Regex.Escape(colours) + ".*data-value=\"Active\" .*data-value=\";#Open;#Later;#\" ", page);
            Assert.Matches("DispForm.aspx\\?ID=2\">Second</a>.*data-value=\"Waiting\" .*data-value=\"Paused\" ", page);
            Assert.Contains("<script src=\"/_layouts/CysaRix.SiteColumns/categoryindicator.js\"", page);
            Assert.Contains("<script src=\"/_layouts/CysaRix.SiteColumns/categorytooltip.js\"", page);

            page = _site.Get("Lists/Tickets/DispForm.aspx?ID=1");
            Assert.Contains("<style type=\"text/css\">.Category_Radio{ display:inline; }</style><div class=\"Category_Item Category_Radio\"", page);
            Assert.Contains("data-value=\"Closed\" " + colours, page);
            Assert.Contains("onload=\"Category_RenderValue(this)\"", page);
            page = _site.Get("Lists/Tickets/EditForm.aspx?ID=2");
            // The edit form reopens with the fill-in radio selected and its text in the box.
            Assert.Contains("value=\"FillInButton\" checked=\"checked\"", page);
            Assert.Contains("value=\"Waiting\" name=\"" + Main + "ff_Radio$FillInText\"", page);
        }

        [Fact]
        public void TheValidationFormulaIsSavedFromItsSectionAndAppliedOnSave()
        {
            string list = _site.CreateList("Orders");
            // A formula naming no column of the list is refused, with the page as typed, and no column is left.
            string page = AddColumn(list, "Stage", "0", -1, Validation + "ifcFormula$VldFormula", "[Stgae]<>\"Closed\"");
            Assert.Contains("refers to a column that does not exist", page);
            // The refused formula is echoed back HTML-encoded in its text area.
            Assert.Contains("[Stgae]&lt;&gt;&quot;Closed&quot;</textarea>", page);
            // No Stage column is left after the refused post.
            Assert.DoesNotContain(">Stage</a>", _site.Get("_layouts/listedit.aspx?List=" + list));
            AddColumn(list, "Stage", "0", -1, Validation + "ifcFormula$VldFormula", "[Stage]<>\"Closed\"", Validation + "ifcMessage$VldMessage", "An order cannot start closed.");
            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Stage");
            // The saved formula is shown again with a leading equals sign.
            Assert.Contains("=[Stage]&lt;&gt;&quot;Closed&quot;</textarea>", page);
            // An unreadable one is refused on the edit page too, and the column keeps its own.
            Assert.Contains("syntax error", _site.Browser.Submit(page, Validation + "ifcFormula$VldFormula", "=LEN([Stage])/2<=3)", Main + "OkButton", "OK"));
            Assert.Contains("=[Stage]&lt;&gt;&quot;Closed&quot;</textarea>", _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Stage"));

            // Closed breaks the formula, so the message is shown and the browser stays on NewForm.
            page = _site.AddItem("Lists/Orders", Main + "ff_Title$ctl00$TextField", "A", Main + "ff_Stage$DropDownChoice", "Closed", Main + "ff_Stage$FillInButton", "DropDownButton");
            Assert.Contains("<span class=\"ms-formvalidation\">An order cannot start closed.</span>", page);
            Assert.Contains("/NewForm.aspx", _site.Browser.Url.ToString());
            page = _site.AddItem("Lists/Orders", Main + "ff_Title$ctl00$TextField", "B", Main + "ff_Stage$DropDownChoice", "Open", Main + "ff_Stage$FillInButton", "DropDownButton");
            Assert.Contains("data-value=\"Open\"", page);
        }

        [Fact]
        public void AChoiceColumnIsConvertedToACategoryColumnAndBack()
        {
            string list = _site.CreateList("Cars");
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=Choice");
            // Builds a standard Choice column with the choices Red and Green, and one item set to
            // Green.
            _site.Browser.Submit(page, Main + "FieldTitle", "Colour", Main + "FieldType", "Choice", Main + "Choices", "Red\nGreen", Main + "OkButton", "OK");
            _site.AddItem("Lists/Cars", Main + "ff_Title$ctl00$TextField", "Mine", Main + "ff_Colour$ctl00$DropDownChoice", "Green");

            page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.Category");
            Assert.Contains("value=\"Convert to Category\"", page);
            // The ctl03 box names the column to convert. The conversion lands on FldEditEx with a
            // category row made from each existing choice, such as Green.
            page = _site.Browser.Submit(page, Convert + "ctl03", "Colour", Convert + "BtnConvert", "Convert");
            Assert.Contains("FldEditEx.aspx", _site.Browser.Url.ToString());
            Assert.Contains("value=\"Green\" maxlength=\"128\"", page);
            Assert.Contains(">Colour</a></td><td>Category</td>", _site.Get("_layouts/listedit.aspx?List=" + list));
            // The existing item keeps its value under the new type.
            Assert.Contains("data-value=\"Green\"", _site.Get("Lists/Cars/AllItems.aspx"));

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Colour");
            // The same button key, labelled differently, converts the column back to Choice.
            page = _site.Browser.Submit(page, Convert + "BtnConvert", "Convert to Choice");
            Assert.Contains(">Colour</a></td><td>Choice</td>", page);
            // As a Choice column, the value renders as a plain cell with no category markup.
            Assert.Contains("<td class=\"ms-vb2\">Green</td>", _site.Get("Lists/Cars/AllItems.aspx"));
        }

        [Fact]
        public void TheTooltipProxyAnswersTheTooltipColumnOrAnError()
        {
            string list = _site.CreateList("Notes");
            AddColumn(list, "Kind", "0", -1, Settings + "ifcTooltip$Tooltip", "RadioTooltipOtherColumn", Settings + "ifcTooltip$ListTooltipColumns", "Title");
            string view = _site.AddItem("Lists/Notes", Main + "ff_Title$ctl00$TextField", "Fish & chips", Main + "ff_Kind$DropDownChoice", "Open", Main + "ff_Kind$FillInButton", "DropDownButton");
            // The view exposes the list id and the tooltip column for the tooltip script, and the
            // test reuses the list id to call the proxy.
            string listId = Regex.Match(view, "data-list=\"([^\"]+)\"").Groups[1].Value;
            Assert.Contains("data-tooltipcolumn=\"Title\"", view);

            string proxy = _site.Host.SiteUrl + "_layouts/CysaRix.SiteColumns/CategoryProxyPage.aspx";
            // Proxy replies start with s for success or e for an error, followed by the text. A
            // bare GET with no item gets an error.
            Assert.StartsWith("e", _site.Browser.Get(proxy));
            string[] item = { "DefaultViewUrl", "/Lists/Notes/AllItems.aspx", "ListId", listId, "TooltipColumn", "Title", "ItemId", "1" };
            // The title comes back HTML-encoded after the s prefix.
            Assert.Equal("sFish &amp; chips", _site.Browser.Submit(string.Empty, item));
            // The item array holds key/value pairs, so index 7 is the ItemId value and index 5 is
            // the TooltipColumn value.
            item[7] = "7";
            Assert.Equal("eThe item is not found.", _site.Browser.Submit(string.Empty, item));
            item[5] = "Nothing";
            // ItemId is still the missing 7 here, yet the reply names the column, so the column is
            // checked before the item is looked up.
            Assert.Equal("eThe tooltip column \"Nothing\" is not found.", _site.Browser.Submit(string.Empty, item));
        }
    }
}
