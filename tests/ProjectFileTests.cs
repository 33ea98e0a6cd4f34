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
			string file = Path.Combine(Install.TempFolder(), "shop.nrp");
			agp.Save(file);
			Assert.Equal("", agp.ProjErr);

			AGP fresh = Install.NewAGP();
			fresh.Load(file, false);
			Assert.True(string.IsNullOrEmpty(fresh.ProjErr), fresh.ProjErr);
			Assert.Equal("Orders overview", fresh.GetV("BodyTitle"));
			Assert.Equal("All orders", fresh.Project.DB.TableItem("orders").TblCaption);
			AGPField customer = fresh.Project.DB.TableItem("orders").FieldItem("customer");
			Assert.Equal("Customer name", customer.FldCaption);
			Assert.Equal(3, fresh.Project.DB.TableItem("orders").FieldCount);
		}
	}
}
