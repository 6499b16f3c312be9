/*
 * Tests the KPI site column end to end through the site's own pages. Each value source gets a
 * column on the field-creation page, and its settings are read back on the field edit page. The
 * tests then check the status icons and values that list views, display forms and the proxy page
 * show. Helpers post the field editor's forms as a browser does, including the postbacks that
 * bring up a source's settings, using control names built from the constants below. All tests
 * share one SiteSession, so each works on lists of its own titles.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    /// <summary>
    /// xUnit hands every test of this class the same SiteSession instance, so lists and columns
    /// made by one test stay on the site for the others; that is why each test creates lists under
    /// titles no other test uses.
    /// </summary>
    public class KPITests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Control-name prefixes of the field editor: Fixed and Dynamic lead to the calculation
        /// controls of the fixed-list and dynamic-list sources, Rule to the goal and warning rules,
        /// Show to the display settings.
        /// </summary>
        private const string Editor = Main + "FieldEditor$";
        private const string Source = Editor + "FormSectionIndicatorValue$";
        private const string Fixed = Source + "InputFormCalculation$FixedListCalculationControl$";
        private const string Dynamic = Source + "InputFormCalculation$DynamicListCalculationControl$";
        private const string Rule = Editor + "FormSectionKPIDisplayRules$InputFormRules$DisplayRule$";
        private const string Show = Editor + "FormSectionKPIDisplayRules$InputFormDisplayValue$DisplayValue$";
        private readonly SiteSession _site;

        public KPITests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>
        /// Gives a list id in braces however it arrives: for example "%7Babc%7D" unescapes to
        /// "{abc}", is trimmed to "abc" and wrapped back to "{abc}", the form the list drop-downs
        /// use as option values.
        /// </summary>
        private static string Guid(string listParameter)
        {
            return "{" + Uri.UnescapeDataString(listParameter).Trim('{', '}') + "}";
        }

        private void AddColumn(string list, string title, string type)
        {
            // The creation page is read first so the submit is made from its form; then title,
            // type and OK are posted.
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=" + type);
            _site.Browser.Submit(page, Main + "FieldTitle", title, Main + "FieldType", type, Main + "OkButton", "OK");
        }

        /// <summary>A list "Tasks..." with a Hours number column and items of these hours (an empty one for "").</summary>
        private string CreateTasks(string title, params string[] hours)
        {
            // The returned id goes into the List parameter of the field pages and, through Guid,
            // into list drop-downs.
            string list = _site.CreateList(title);
            AddColumn(list, "Hours", "Number");
            for (int i = 0; i < hours.Length; i++)
            {
                // Items are titled t0, t1 and so on; an empty hours string leaves that item's
                // Hours field empty.
                _site.AddItem("Lists/" + title, Main + "ff_Title$ctl00$TextField", "t" + i, Main + "ff_Hours$ctl00$TextField", hours[i]);
            }
            return list;
        }

        /// <summary>The display rules and display settings of a KPI column: goal, warning, better values, show mode, icons.</summary>
        private static string[] Rules(string goal, string warning, string better, string show, string icons)
        {
            // Both goal and warning take their static-value radios, so the values given are fixed
            // numbers; better, show and icons are drop-down option values, which the tests read
            // back as better 1 = Lower, show 3 = Goal/warning column values, icons 1 = Traffic
            // Lights and icons 4 = Shapes.
            return new[] { Rule + "DropDownBetterValue", better, Rule + "GoalSource", "radioGoalStatic", Rule + "txtGoalStaticValue", goal,
                Rule + "WarningSource", "radioWarningStatic", Rule + "txtWarningStaticValue", warning,
                Show + "DropDownShowValue", show, Show + "DropDownStatusIcon", icons, Show + "txtGoalText", "Goal", Show + "txtValueText", "Value" };
        }

        /// <summary>Adds a KPI column of this source (its radio), after the postbacks that show its settings (the source, then the list chosen).</summary>
        private string AddKpi(string list, string title, string source, string sourceList, params string[] settings)
        {
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.KPI");
            // These fields go with every post, so each postback keeps the title, type and source
            // set by the earlier ones.
            string[] common = { Main + "FieldTitle", title, Main + "FieldType", "CysaRix.KPI", Source + "FormIndicatorValueType$IndicatorType", source };
            // The first post names the source's radio as __EVENTTARGET, a postback after which the
            // page holds that source's setting controls for the later posts to fill.
            page = _site.Browser.Submit(page, SiteSession.Append(common, "__EVENTTARGET", Source + "FormIndicatorValueType$" + source));
            if (sourceList != null)
            {
                // Choosing the list is a postback of its own, after which the page offers that
                // list's views; it uses the Fixed prefix, so a list given here serves the
                // fixed-list source.
                page = _site.Browser.Submit(page, SiteSession.Append(common, Fixed + "InputFormList$DropDownList", Guid(sourceList), "__EVENTTARGET", Fixed + "InputFormList$DropDownList"));
            }
            // The page after OK is returned so a test can read an error the editor shows instead
            // of saving.
            return _site.Browser.Submit(page, SiteSession.Append(SiteSession.Append(common, settings), Main + "OkButton", "OK"));
        }

        /// <summary>The id of a view of the KPI editor's or form's view drop-down (by its title).</summary>
        private static string ViewId(string page, string dropDown, string title)
        {
            // Lazy and Singleline, the match runs from the select whose name ends in the
            // drop-down's name to its first closing tag, across lines; the option's value must be
            // its last attribute and its text exactly the title, and no match gives an empty
            // string.
            Match select = Regex.Match(page, "name=\"[^\"]*" + Regex.Escape(dropDown) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            return Regex.Match(select.Groups[1].Value, "value=\"([^\"]+)\">" + Regex.Escape(title) + "<").Groups[1].Value;
        }

        private static string Icon(string page)
        {
            // The file name of the first KPI icon on the page, such as "flag_g.png"; empty when
            // the page shows none.
            return Regex.Match(page, "/_layouts/images/CysaRix.SiteColumns/KPI/(\\w+\\.png)").Groups[1].Value;
        }

        private string Proxy(string listId, string field, string item)
        {
            // The list id is escaped since it carries braces; field name and item id go as they
            // are. The answer is raw text, which the proxy test reads as starting with 's' for a
            // cell or 'e' for an error.
            string form = "ListId=" + Uri.EscapeDataString(listId) + "&FieldName=" + field + "&ItemId=" + item;
            return _site.Browser.Send(_site.Host.SiteUrl + "_layouts/CysaRix.SiteColumns/KPIProxyPage.aspx", Encoding.UTF8.GetBytes(form), "application/x-www-form-urlencoded");
        }

        [Fact]
        public void EachSourceIsSavedWithItsSettingsAndShownAgain()
        {
            // The tasks list has no items: this test checks only that each source's settings come
            // back.
            string tasks = CreateTasks("SourceTasks");
            string list = _site.CreateList("Sources");
            AddColumn(list, "Done", "Number");
            AddColumn(list, "Total", "Number");
            AddColumn(list, "Site", "Text");
            // Each source gets different rule values, so each read-back can be told apart from the
            // others.
            AddKpi(list, "Health", "RadioIndicatorCurrentItem", null, SiteSession.Append(Rules("80", "50", "0", "3", "1"),
                Source + "InputFormFormula$TextFormula", "[Done]/[Total]*100", Editor + "FormSectionDetailsLink$InputFormDetailsPage$txtDetailsPage", "/Lists/Sources/AllItems.aspx"));
            AddKpi(list, "Count", "RadioIndicatorFixedList", tasks, SiteSession.Append(Rules("2", "4", "1", "2", "4"),
                Fixed + "InputFormCalculation$CalculationType", "RadioCalculationUsingAllItems", Fixed + "InputFormCalculation$DropDownCalculationValue", "3",
                Fixed + "InputFormCalculation$DropDownCalculationField", "Hours"));
            AddKpi(list, "Remote", "RadioIndicatorDynamicList", null, SiteSession.Append(Rules("5", "1", "0", "0", "5"),
                Dynamic + "InputFormSiteColumn$DropDownWebColumn", "Site", Dynamic + "InputFormListViewUrl$TxtListViewUrl", "Lists/SourceTasks/AllItems.aspx",
                Dynamic + "InputFormCalculation$CalculationType", "RadioAggregationFunction", Dynamic + "InputFormCalculation$DropDownAggFuncType", "1",
                Dynamic + "InputFormCalculation$TxtAggFuncField", "Hours"));
            AddKpi(list, "Own", "RadioIndicatorUserDefined", null, Source + "InputFormShowDescription$CheckShowDescription", "on");

            string page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Health");
            Assert.Contains("value=\"RadioIndicatorCurrentItem\" checked", page);
            // The formula comes back with a leading '=' although it was entered without one.
            Assert.Matches("TextFormula\"[^>]*>\\s*=\\[Done\\]/\\[Total\\]\\*100</textarea>", page);
            Assert.Matches("value=\"80\"[^>]*txtGoalStaticValue", page);
            Assert.Matches("value=\"50\"[^>]*txtWarningStaticValue", page);
            Assert.Contains("<option selected=\"selected\" value=\"3\">Goal/warning column values", page);
            Assert.Contains("<option selected=\"selected\" value=\"1\">Traffic Lights", page);
            Assert.Matches("value=\"/Lists/Sources/AllItems.aspx\"[^>]*txtDetailsPage", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Count");
            Assert.Contains("value=\"RadioIndicatorFixedList\" checked", page);
            Assert.Contains("<option selected=\"selected\" value=\"" + Guid(tasks) + "\">SourceTasks", page);
            Assert.Contains("value=\"RadioCalculationUsingAllItems\" checked", page);
            // Calculation value 3 reads back as Maximum, and below better 1 as Lower and icons 4
            // as Shapes.
            Assert.Contains("<option selected=\"selected\" value=\"3\">Maximum", page);
            Assert.Contains("<option selected=\"selected\" value=\"Hours\">Hours", page);
            Assert.Contains("<option selected=\"selected\" value=\"1\">Lower", page);
            Assert.Contains("<option selected=\"selected\" value=\"4\">Shapes", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Remote");
            Assert.Contains("value=\"RadioIndicatorDynamicList\" checked", page);
            Assert.Contains("<option selected=\"selected\" value=\"Site\">Site", page);
            Assert.Matches("value=\"Lists/SourceTasks/AllItems.aspx\"[^>]*TxtListViewUrl", page);
            Assert.Contains("value=\"RadioAggregationFunction\" checked", page);
            Assert.Contains("<option selected=\"selected\" value=\"1\">Last Item", page);
            // No "{0}" is left on the dynamic source's page, so its texts have their placeholders
            // filled.
            Assert.DoesNotContain("{0}", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Own");
            Assert.Contains("value=\"RadioIndicatorUserDefined\" checked", page);
            Assert.Matches("CheckShowDescription\" checked=\"checked\"", page);
            // The user-defined column's page carries a confirm script that stops the submit when
            // it is declined.
            Assert.Contains("editing pages. Continue?&#39;)) return false;", page);
        }

        [Fact]
        public void AFormulaNamingNoColumnOrUnreadableAnywhereIsRefusedAndNoColumnIsKept()
        {
            string list = _site.CreateList("Refused");
            AddColumn(list, "Score", "Number");
            AddColumn(list, "Max", "Number");
            // Read whole, whatever its empty values give (a division by an empty column first).
            Func<string, string, string> add = (name, formula) => AddKpi(list, name, "RadioIndicatorCurrentItem", null,
                SiteSession.Append(Rules("2", "1", "0", "0", "0"), Source + "InputFormFormula$TextFormula", formula));
            // A misspelt column name and an unbalanced parenthesis each get their own message.
            Assert.Contains("The formula refers to a column that does not exist.", add("Misspelt", "[Score]/[Max]*[Wieght]"));
            Assert.Contains("The formula contains a syntax error or is not supported.", add("Unclosed", "=([Score]/[Max]*100"));
            // The data file holds the stored site, so the absent title shows no column named
            // Misspelt was kept.
            Assert.DoesNotContain("Misspelt", System.IO.File.ReadAllText(_site.DataFile));
        }

        [Fact]
        public void ACurrentItemIconFollowsItsFormulaInTheViewAndTheDisplayForm()
        {
            string list = _site.CreateList("Progress");
            AddColumn(list, "Done", "Number");
            AddColumn(list, "Total", "Number");
            // Goal 0.8, warning 0.5, better 0: rows of Done 8, 6 and 2 over 10 give 0.8, 0.6 and
            // 0.2, so green at the goal, yellow between warning and goal, red under the warning.
            AddKpi(list, "Health", "RadioIndicatorCurrentItem", null, SiteSession.Append(Rules("0.8", "0.5", "0", "2", "0"),
                Source + "InputFormFormula$TextFormula", "=[Done]/[Total]"));
            string view = null;
            foreach (string[] item in new[] { new[] { "A", "8" }, new[] { "B", "6" }, new[] { "C", "2" } })
            {
                view = _site.AddItem("Lists/Progress", Main + "ff_Title$ctl00$TextField", item[0], Main + "ff_Done$ctl00$TextField", item[1], Main + "ff_Total$ctl00$TextField", "10");
            }
            // The page after the last save is the list view with all three rows in order.
            Assert.Equal(new[] { "flag_g.png", "flag_y.png", "flag_r.png" }, Regex.Matches(view, "KPI/(\\w+\\.png)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
            Assert.Contains(" Value 0.6</a>", view);
            Assert.Equal("flag_y.png", Icon(_site.Get("Lists/Progress/DispForm.aspx?ID=2")));

            _site.Browser.Submit(_site.Get("Lists/Progress/EditForm.aspx?ID=2"), Main + "ff_Title$ctl00$TextField", "B", Main + "ff_Done$ctl00$TextField", "9",
                Main + "ff_Total$ctl00$TextField", "10", Main + "SaveButton", "Save");
            // Done 9 makes 0.9, over the goal, so row B's display form turns green.
            Assert.Equal("flag_g.png", Icon(_site.Get("Lists/Progress/DispForm.aspx?ID=2")));

            // The formula follows a renamed column; the renamed KPI keeps its forms beside a new column of its old name.
            _site.Browser.Submit(_site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Total"), Main + "FieldTitle", "Cap", Main + "OkButton", "OK");
            string edit = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Health");
            // Renaming Total to Cap rewrote the stored formula to [Cap].
            Assert.Matches("TextFormula\"[^>]*>\\s*=\\[Done\\]/\\[Cap\\]</textarea>", edit);
            // The rules are posted again with the new title Gauge so the KPI keeps its settings.
            _site.Browser.Submit(edit, SiteSession.Append(Rules("0.8", "0.5", "0", "2", "0"), Main + "FieldTitle", "Gauge", Source + "FormIndicatorValueType$IndicatorType", "RadioIndicatorCurrentItem",
                Source + "InputFormFormula$TextFormula", "=[Done]/[Cap]", Main + "OkButton", "OK"));
            // The new column titled Health is posted as ff_Health0 below, while the KPI's own
            // column keeps the name Health; the renamed Total still posts as ff_Total.
            AddColumn(list, "Health", "Number");
            view = _site.Browser.Submit(_site.Get("Lists/Progress/EditForm.aspx?ID=2"), Main + "ff_Title$ctl00$TextField", "B", Main + "ff_Done$ctl00$TextField", "6",
                Main + "ff_Total$ctl00$TextField", "10", Main + "ff_Health0$ctl00$TextField", "7", Main + "SaveButton", "Save");
            // Row B back at 6 of 10 shows yellow again, and the new Number column's 7 shows in its
            // own cell.
            Assert.Equal(new[] { "flag_g.png", "flag_y.png", "flag_r.png" }, Regex.Matches(view, "KPI/(\\w+\\.png)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray());
            Assert.Contains("<td class=\"ms-vb2\">7</td>", view);
            Assert.Equal("flag_y.png", Icon(_site.Get("Lists/Progress/DispForm.aspx?ID=2")));
        }

        [Fact]
        public void AFixedListGivesTheCountThePercentageAndTheFunctionsOfAView()
        {
            // Hours 3, 5, 10 and one item left empty.
            string tasks = CreateTasks("Jobs", "3", "5", "10", "");
            // Restart is given the farm's XML: the Jobs list's first view is copied as Long, not
            // default, with its own id and file and a query of Hours of 5 or more, so it holds the
            // items of 5 and 10.
            _site.Restart(farm =>
            {
                XElement views = farm.Descendants("List").Single(l => (string)l.Attribute("Title") == "Jobs").Element("Views");
                XElement done = new XElement(views.Element("View"));
                done.SetAttributeValue("Id", System.Guid.NewGuid());
                done.SetAttributeValue("Title", "Long");
                done.SetAttributeValue("File", "Long.aspx");
                done.SetAttributeValue("Default", false);
                done.Element("Query").Value = "<Where><Geq><FieldRef Name=\"Hours\"/><Value Type=\"Number\">5</Value></Geq></Where>";
                views.Add(done);
            });
            string board = _site.CreateList("Board");
            // These two postbacks are done here rather than through AddKpi, to keep the page after
            // the list postback and read the views' ids from it.
            string page = _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + board + "&FieldType=CysaRix.KPI"), Main + "FieldType", "CysaRix.KPI",
                Source + "FormIndicatorValueType$IndicatorType", "RadioIndicatorFixedList", "__EVENTTARGET", Source + "FormIndicatorValueType$RadioIndicatorFixedList");
            page = _site.Browser.Submit(page, Source + "FormIndicatorValueType$IndicatorType", "RadioIndicatorFixedList", Fixed + "InputFormList$DropDownList", Guid(tasks),
                "__EVENTTARGET", Fixed + "InputFormList$DropDownList");
            string all = ViewId(page, "DropDownView", "All Items");
            string longer = ViewId(page, "DropDownCalculationView", "Long");
            string calculation = Fixed + "InputFormCalculation$";
            // Each row holds title, calculation radio, function value and field; the results below
            // show 0 as sum, 1 average, 2 minimum and 3 maximum.
            string[][] columns =
            {
                new[] { "Count", "RadioNumberOfItemsInView", "0", "" },
                new[] { "Share", "RadioPercentageOfItemsInView", "0", "" },
                new[] { "Sum", "RadioCalculationUsingAllItems", "0", "Hours" },
                new[] { "Average", "RadioCalculationUsingAllItems", "1", "Hours" },
                new[] { "Min", "RadioCalculationUsingAllItems", "2", "Hours" },
                new[] { "Max", "RadioCalculationUsingAllItems", "3", "Hours" }
            };
            foreach (string[] column in columns)
            {
                // Share takes goal 0.6 and warning 0.4, the others 4 and 3.5; all take better 0,
                // show 2 and icons 5.
                AddKpi(board, column[0], "RadioIndicatorFixedList", tasks, SiteSession.Append(Rules(column[0] == "Share" ? "0.6" : "4", column[0] == "Share" ? "0.4" : "3.5", "0", "2", "5"),
                    Fixed + "InputFormView$DropDownView", all, calculation + "CalculationType", column[1], calculation + "DropDownCalculationView", longer,
                    calculation + "DropDownCalculationValue", column[2], calculation + "DropDownCalculationField", column[3]));
            }
            _site.AddItem("Lists/Board", Main + "ff_Title$ctl00$TextField", "Row");
            page = _site.Get("Lists/Board/DispForm.aspx?ID=1");
            string[] shown = Regex.Matches(page, "KPI/(\\w+)\\.png' alt=' Value ([^']+)'").Cast<Match>().Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).ToArray();
            // All Items has 4 items, so count 4 meets the goal; Long has 2 of them, 50% between
            // 0.4 and 0.6; the sum is 3+5+10=18; the average is 18/3=6, leaving out the empty
            // item; the minimum 3 is under 3.5, so red; the maximum is 10.
            Assert.Equal(new[] { "4 mark_g", "50% mark_y", "18 mark_g", "6 mark_g", "3 mark_r", "10 mark_g" }, shown);
        }

        [Fact]
        public void AUserDefinedKpiTakesTheSettingsEnteredOnItsItemForm()
        {
            string tasks = CreateTasks("Chores", "3", "5");
            string list = _site.CreateList("Targets");
            // The column gets no settings, since a user-defined KPI takes its list, view,
            // calculation and rules from each item's form.
            AddKpi(list, "Own", "RadioIndicatorUserDefined", null);
            string own = Main + "ff_Own$";
            string page = _site.Get("Lists/Targets/NewForm.aspx");
            // The list choice is a postback, after which the page has the view drop-down the next
            // post reads an id from.
            page = _site.Browser.Submit(page, Main + "ff_Title$ctl00$TextField", "Mine", own + "ctl00$InputFormList$DropDownList", Guid(tasks), "__EVENTTARGET", own + "ctl00$InputFormList$DropDownList");
            // The minimum of Hours over 3 and 5 is 3; with better 1 (Lower), goal 3 and warning 5,
            // 3 meets the goal and shows green.
            page = _site.Browser.Submit(page, Main + "ff_Title$ctl00$TextField", "Mine", own + "ctl00$InputFormList$DropDownList", Guid(tasks),
                own + "ctl00$InputFormView$DropDownView", ViewId(page, "ff_Own$ctl00$InputFormView$DropDownView", "All Items"),
                own + "ctl00$InputFormCalculation$CalculationType", "RadioCalculationUsingAllItems", own + "ctl00$InputFormCalculation$DropDownCalculationValue", "2",
                own + "ctl00$InputFormCalculation$DropDownCalculationField", "Hours", own + "ctl01$DropDownBetterValue", "1", own + "ctl01$txtGoalValue", "3",
                own + "ctl01$txtWarningValue", "5", Main + "SaveButton", "Save");
            Assert.Contains("ITEMID=1</span>", page);
            Assert.Equal("mark_g.png", Icon(_site.Get("Lists/Targets/DispForm.aspx?ID=1")));

            page = _site.Get("Lists/Targets/EditForm.aspx?ID=1");
            Assert.Contains("<option selected=\"selected\" value=\"2\">Minimum", page);
            // Only the goal and warning change, to 1 and 2; the minimum 3 is now above the
            // warning, so it shows red.
            page = _site.Browser.Submit(page, Main + "ff_Title$ctl00$TextField", "Mine", own + "ctl00$InputFormCalculation$CalculationType", "RadioCalculationUsingAllItems",
                own + "ctl01$DropDownBetterValue", "1", own + "ctl01$txtGoalValue", "1",
                own + "ctl01$txtWarningValue", "2", Main + "SaveButton", "Save");
            Assert.Equal("mark_r.png", Icon(_site.Get("Lists/Targets/DispForm.aspx?ID=1")));
        }

        [Fact]
        public void TheProxyPageAnswersAnItemsCellOrTheError()
        {
            string tasks = CreateTasks("Errands", "2", "4");
            string list = _site.CreateList("Desk");
            AddKpi(list, "Sum", "RadioIndicatorFixedList", tasks, SiteSession.Append(Rules("5", "3", "0", "2", "2"),
                Fixed + "InputFormCalculation$CalculationType", "RadioCalculationUsingAllItems", Fixed + "InputFormCalculation$DropDownCalculationValue", "0",
                Fixed + "InputFormCalculation$DropDownCalculationField", "Hours"));
            string view = _site.AddItem("Lists/Desk", Main + "ff_Title$ctl00$TextField", "Row");
            Assert.Contains("<script type=\"text/javascript\" src=\"/_layouts/CysaRix.SiteColumns/kpi.js?v=1.5\"></script>", view);
            // The view carries the KPI script and names the field, the same name the proxy page
            // takes as FieldName.
            Assert.Contains("FieldName:\"Sum\"", view);

            string answer = Proxy(Guid(list), "Sum", "1");
            // The sum of 2 and 4 is 6, over the goal of 5, so the dot is green; the link leads to
            // the source list's view.
            Assert.StartsWith("s<a href='/Lists/Errands/AllItems.aspx' title=' Value 6'>", answer);
            Assert.Contains("KPI/dot_g.png", answer);
            // An id that names no list gets the error answer.
            Assert.StartsWith("e", Proxy("not-a-list", "Sum", "1"));
        }
    }
}
