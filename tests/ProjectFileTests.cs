/*
 * Saves a project with a setting, table and field captions and 64-bit sizes and chart axis bounds.
 * It then loads the file into a new instance and checks that every value comes back.
 */
using System.IO;
using Xunit;

namespace DORLERO.Tests
{
	public class ProjectFileTests
	{
		private const string Shop = "CREATE TABLE orders (id INTEGER PRIMARY KEY, customer VARCHAR(40) NOT NULL, total DECIMAL(10,2));";

		[Fact]
		public void SettingsTablesAndFieldsSurviveSaveAndLoad()
		{
			AGP agp = Install.NewAGP("shop");
			Databases.LoadSqlite(agp, Databases.Sqlite(Shop));
			Assert.Equal("", agp.ProjErr);
			agp.SetV("BodyTitle", "Orders overview");
			agp.Project.DB.TableItem("orders").TblCaption = "All orders";
			agp.Project.DB.TableItem("orders").FieldItem("customer").FldCaption = "Customer name";
			// 4294967295 is above int.MaxValue (2147483647), and -3000000000 and 5000000000 are
			// outside the int range, so these values come back unchanged only if save and load
			// keep them as longs.
			agp.Project.DB.TableItem("orders").FieldItem("customer").FldSize = 4294967295L;
			agp.Project.DB.TableItem("orders").FieldItem("customer").FldTagMaxLength = 4294967295L;
			agp.Project.DB.TableItem("orders").AddChart("bytotal");
			agp.Project.DB.TableItem("orders").ChartItem("bytotal").ChartYAxisMinValue = -3000000000L;
			agp.Project.DB.TableItem("orders").ChartItem("bytotal").ChartYAxisMaxValue = 5000000000L;
			string file = Path.Combine(Install.TempFolder(), "shop.nrp");
			agp.Save(file);
			Assert.Equal("", agp.ProjErr);

			// A new instance shows the values come from the file and not from memory left over
			// from the first project.
			AGP fresh = Install.NewAGP();
			fresh.Load(file, false);
			Assert.True(string.IsNullOrEmpty(fresh.ProjErr), fresh.ProjErr);
			Assert.Equal("Orders overview", fresh.GetV("BodyTitle"));
			Assert.Equal("All orders", fresh.Project.DB.TableItem("orders").TblCaption);
			AGPField customer = fresh.Project.DB.TableItem("orders").FieldItem("customer");
			Assert.Equal("Customer name", customer.FldCaption);
			Assert.Equal(4294967295L, customer.FldSize);
			Assert.Equal(4294967295L, customer.FldTagMaxLength);
			AGPChart chart = fresh.Project.DB.TableItem("orders").ChartItem("bytotal");
			Assert.Equal(-3000000000L, chart.ChartYAxisMinValue);
			Assert.Equal(5000000000L, chart.ChartYAxisMaxValue);
			// Three is the column count of the schema, so loading neither drops nor duplicates
			// fields.
			Assert.Equal(3, fresh.Project.DB.TableItem("orders").FieldCount);
		}
	}
}
