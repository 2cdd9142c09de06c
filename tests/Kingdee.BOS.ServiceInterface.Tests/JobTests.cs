/*
 * Checks each job end to end against the running site. Every call goes through Client to
 * json/reply/{name} or auth/credentials. Most answers are compared as compact JSON strings, so
 * property order, array order and spelling must match the server exactly. The query tests chain
 * CreateQuery, ExecuteQuery and DisposeQuery on a trimmed BD_Material model. The tests rely on
 * data already in the site, such as materials M001 and M003 and one data center.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Kingdee.BOS.ServiceInterface.Tests
{
    /// <summary>One test a job, through HTTP against the running site</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh admin client with
        /// an empty cookie jar. That client is signed in only by its default Basic header.
        /// </summary>
        private readonly Client admin = new Client();

        private static string Json(JToken token)
        {
            // Formatting.None writes JSON without whitespace, which lets the expected strings be
            // compared character for character.
            return token.ToString(Formatting.None);
        }

        [Fact]
        public void Start_RegistersBuiltInAndEmittedServices()
        {
            var anonymous = new Client(null);
            // A known service that needs sign-in gives 401 to a client with no credentials, rather
            // than 404.
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.Send("json/reply/BD_MaterialSave", new { }).StatusCode);
            HttpResponseMessage unknown = anonymous.Send("json/reply/NoSuchRequest", new { });
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
            // The CORS header is expected even on the 404 for an unknown request name.
            Assert.Equal("*", unknown.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public void SignIn_ByCredentialsAndBasic_RefusesWrongPassword()
        {
            var client = new Client(null);
            Assert.Equal(HttpStatusCode.Unauthorized, client.Send("json/reply/GetAccountVersion", new { }).StatusCode);
            // The same refused call gives a 302 to /login.aspx instead of a 401 when the client
            // asks for HTML.
            HttpResponseMessage redirect = client.Send("json/reply/GetAccountVersion", new { }, "text/html");
            Assert.Equal(HttpStatusCode.Redirect, redirect.StatusCode);
            Assert.Equal("/login.aspx", redirect.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.Unauthorized,
                client.Send("auth/credentials", new { UserName = "administrator", Password = "wrong" }).StatusCode);

            // This client has no Basic header. After this sign-in, only the ss-id cookie lets the
            // GetAccountVersion call below succeed. The SessionId in the answer must equal that
            // cookie.
            HttpResponseMessage signIn = client.Send("auth/credentials", new { UserName = "administrator", Password = "admin123" });
            JObject auth = Client.Read(signIn);
            Assert.Equal("administrator", (string)auth["UserName"]);
            Assert.Equal(client.Cookies.GetCookies(Client.BaseUrl)["ss-id"].Value, (string)auth["SessionId"]);
            Assert.Equal("1.0", (string)client.Reply("GetAccountVersion", new { })["Result"]["Version"]);

            Assert.Equal("1.0", (string)new Client("demo:demo123").Reply("GetAccountVersion", new { })["Result"]["Version"]);
            // A real user name with another user's password gets 401. Reply passes here only
            // because 401 is the expected status.
            new Client("demo:admin123").Reply("GetAccountVersion", new { }, HttpStatusCode.Unauthorized);
        }

        [Fact]
        public void GetAccounts_GivesTheDataCenterOfWebConfig()
        {
            // The expected data center id is the one RuleTests uses to build its context.
            Assert.Equal("{\"Result\":{\"Accounts\":[{\"AccountId\":\"5f3e2a1b9c8d7e6f5a4b3c2d\",\"AccountName\":\"K3Cloud演示数据中心\","
                + "\"ServiceSiteUrl\":\"http://127.0.0.1:8080/\",\"Version\":\"1.0\"}]}}", Json(admin.Reply("GetAccounts", new { })));
        }

        [Fact]
        public void GetAccountVersion()
        {
            Assert.Equal("{\"Result\":{\"Version\":\"1.0\"}}", Json(admin.Reply("GetAccountVersion", new { })));
        }

        [Fact]
        public void GetServiceCategories_FormServicesByTopClassThenTwoEmptyCategories()
        {
            // Three top categories come back in a fixed order. Only the first has children, nested
            // two levels: SCM holds BD and SAL, and FIN holds GL.
            JToken categories = admin.Reply("GetServiceCategories", new { })["Result"]["Categories"];
            Assert.Equal("[{\"CategoryId\":\"SCM\",\"CategoryName\":\"供应链\",\"Children\":[{\"CategoryId\":\"BD\",\"CategoryName\":\"基础管理\"},"
                + "{\"CategoryId\":\"SAL\",\"CategoryName\":\"销售管理\"}]},"
                + "{\"CategoryId\":\"FIN\",\"CategoryName\":\"财务会计\",\"Children\":[{\"CategoryId\":\"GL\",\"CategoryName\":\"总账\"}]}]",
                Json(categories[0]["Children"]));
            Assert.Equal(new[] { "SCTop-FormServices", "SCTop-ReporyQueryService", "SCTop-WorkflowServices" },
                categories.Select(c => (string)c["CategoryId"]));
            Assert.Equal("[]", Json(categories[1]["Children"]));
            Assert.Equal("[]", Json(categories[2]["Children"]));
        }

        [Fact]
        public void GetServiceModels_DescribesEachFormService()
        {
            // Each model's category id is one of the child categories above, BD or SAL. The key is
            // written exactly as the server spells it.
            Assert.Equal("[{\"CategroyId\":\"BD\",\"ServiceId\":\"BD_MaterialSave\",\"ServiceName\":\"物料保存\",\"Version\":\"1.0\"},"
                + "{\"CategroyId\":\"SAL\",\"ServiceId\":\"SAL_SaleOrderSave\",\"ServiceName\":\"销售订单保存\",\"Version\":\"1.0\"}]",
                Json(admin.Reply("GetServiceModels", new { })["Result"]["Models"]));
        }

        private static string FieldKeys(JToken entity)
        {
            // Joins the entity's field keys in server order. For two fields the result is
            // "FNumber,FName".
            return string.Join(",", entity["Fields"].Select(f => (string)f["FieldKey"]));
        }

        [Fact]
        public void GetFormModel_FieldsInTabOrderWithPrimaryKey_SubEntriesUnderTheirEntry()
        {
            JToken material = admin.Reply("GetFormModel", new { FormId = "BD_Material" })["Result"]["Model"];
            // Head fields come in tab order, and the primary key is appended last, at index 3.
            Assert.Equal("FNumber,FName,FSpecification,FMATERIALID", FieldKeys(material["HeadEntity"]));
            Assert.Equal("{\"FieldKey\":\"FMATERIALID\",\"FriendlyName\":\"基本信息主键\",\"FieldTypeCode\":11,\"ElementType\":0,\"MustInput\":false}",
                Json(material["HeadEntity"]["Fields"][3]));
            // Single() asserts there is exactly one sub-head entity. It repeats the material
            // primary key FMATERIALID as its last field.
            Assert.Equal("FBaseUnit,FWeight,FMATERIALID", FieldKeys(material["SubHeadEntities"].Single()));
            Assert.Empty(material["EntryEntities"]);

            JToken order = admin.Reply("GetFormModel", new { FormId = "SAL_SaleOrder" })["Result"]["Model"];
            Assert.Equal("FBillNo,FDate,FCustName,FID", FieldKeys(order["HeadEntity"]));
            // The order has exactly one entry entity, ending with FEntryID. That entry holds
            // exactly one child entity, FOrderEntryPlan, which ends with FDetailID.
            JToken entry = order["EntryEntities"].Single();
            Assert.Equal("FMaterialNumber,FQty,FPrice,FEntryID", FieldKeys(entry));
            Assert.Equal("FOrderEntryPlan", (string)entry["Children"].Single()["EntityKey"]);
            Assert.Equal("FPlanDate,FPlanQty,FDetailID", FieldKeys(entry["Children"].Single()));

            // An unknown FormId is a 500, not an empty model. The error code is KDException.
            JObject unknown = admin.Reply("GetFormModel", new { FormId = "XX_Unknown" }, HttpStatusCode.InternalServerError);
            Assert.Equal("KDException", (string)unknown["ResponseStatus"]["ErrorCode"]);
        }

        /// <summary>
        /// Filters the fetched model, so the kept fields follow the model's order, not the argument
        /// order. For example, ("FMATERIALID", "FNumber") keeps FNumber first. The sub-head entity
        /// is left whole, so query rows also carry its fields.
        /// </summary>
        private JToken MaterialModel(params string[] headFields)
        {
            JToken model = admin.Reply("GetFormModel", new { FormId = "BD_Material" })["Result"]["Model"];
            model["HeadEntity"]["Fields"] = new JArray(model["HeadEntity"]["Fields"].Where(f => headFields.Contains((string)f["FieldKey"])));
            return model;
        }

        /// <summary>
        /// Creates a new query on each call and returns only ResultData.
        /// </summary>
        private JToken Query(JToken model, string filter, string order = null)
        {
            string queryId = (string)admin.Reply("CreateQuery", new { Model = model })["Result"]["QueryId"];
            return admin.Reply("ExecuteQuery", new { QueryId = queryId, FilterString = filter, OrderString = order })["Result"]["ResultData"];
        }

        [Fact]
        public void Query_CreateExecuteDispose()
        {
            JToken model = MaterialModel("FNumber", "FName", "FMATERIALID");
            JObject created = admin.Reply("CreateQuery", new { Model = model });
            string queryId = (string)created["Result"]["QueryId"];
            // CreateQuery echoes the model back unchanged.
            Assert.Equal(Json(model), Json(created["Result"]["Model"]));

            JObject rows = admin.Reply("ExecuteQuery", new { QueryId = queryId, FilterString = "FNumber IN ('M001','M003')", OrderString = "FNumber DESC" });
            // Each row lists the head fields and then the sub-head fields. For M003 that is
            // FNumber "M003", FName, FMATERIALID 3, then FBaseUnit, FWeight 0.002 and FMATERIALID
            // 3 again. DESC puts M003 before M001.
            Assert.Equal("[[\"M003\",\"垫片\",3,\"片\",0.002,3],[\"M001\",\"螺钉\",1,\"个\",0.01,1]]", Json(rows["Result"]["ResultData"]));

            Assert.Equal("{}", Json(admin.Reply("DisposeQuery", new { QueryId = queryId })));
            JObject gone = admin.Reply("ExecuteQuery", new { QueryId = queryId }, HttpStatusCode.InternalServerError);
            // Once disposed, the QueryId is unknown. ExecuteQuery then gives a 500 whose message
            // starts with this text.
            Assert.StartsWith("查询状态标识未发现", (string)gone["ResponseStatus"]["Message"]);
        }

        [Fact]
        public void FormService_SavesARecordThatAQueryFinds_MissingMustInputIsAnError()
        {
            // Takes the first 8 hex digits of a new Guid, so repeated runs save distinct numbers.
            string number = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            JObject saved = admin.Reply("BD_MaterialSave", new { FNumber = number, FName = "弹簧", FSpecification = "S1" });
            long id = (long)saved["Result"]["Id"];
            Assert.Null(saved["Result"]["ResponseStatus"]);
            JToken model = MaterialModel("FMATERIALID", "FNumber", "FName", "FSpecification");
            // The row holds FNumber, FName, FSpecification, the new id, then null for the sub-head
            // FBaseUnit and FWeight that the save left unset, then the id again.
            Assert.Equal("[[\"" + number + "\",\"弹簧\",\"S1\"," + id + ",null,null," + id + "]]", Json(Query(model, "FNumber = '" + number + "'")));

            // A missing must-input field still returns 200 OK. The failure appears only in
            // Result.ResponseStatus, and the empty query after it shows nothing was saved.
            JObject refused = admin.Reply("BD_MaterialSave", new { FName = number });
            Assert.Equal("{\"ErrorCode\":\"500\",\"Errors\":[{\"Message\":\"字段“编码”是必录项\"}]}", Json(refused["Result"]["ResponseStatus"]));
            Assert.Empty(Query(model, "FName = '" + number + "'"));

            // saves at the same time each get their own result
            bool[] succeeded = Enumerable.Range(0, 200).AsParallel().AsOrdered().WithDegreeOfParallelism(8).Select(i => admin.Reply("BD_MaterialSave",
                i % 2 == 0 ? (object)new { FNumber = number + i, FName = "x" } : new { FName = "x" }).SelectToken("Result.ResponseStatus") == null).ToArray();
            // AsOrdered keeps results in index order across the 8 workers. Even indexes carry a
            // unique FNumber (number + i) and must succeed, while odd ones lack FNumber and must
            // fail. The expected pattern is true, false, true, and so on.
            Assert.Equal(Enumerable.Range(0, 200).Select(i => i % 2 == 0), succeeded);
        }

        [Fact]
        public void CustomBusinessService_RunsThePlugIn_RefusesOtherTypes()
        {
            // The plug-in is named by an assembly-qualified type name. Its Parameters come back
            // wrapped twice, as Result.Result.
            JObject result = admin.Reply("CustomBusinessService", new
            {
                Type = "Kingdee.BOS.ServiceInterface.CustomBusinessServicePlugin, Kingdee.BOS.ServiceInterface",
                Parameters = new { FormId = "BD_Material", Count = 2 }
            });
            Assert.Equal("{\"Result\":{\"Result\":{\"FormId\":\"BD_Material\",\"Count\":2}}}", Json(result));

            // A type from the same assembly that is not this plug-in is refused with a 500 whose
            // message is just "Error".
            JObject refused = admin.Reply("CustomBusinessService", new
            {
                Type = "Kingdee.BOS.ServiceInterface.QueryServiceController, Kingdee.BOS.ServiceInterface",
                Parameters = new { }
            }, HttpStatusCode.InternalServerError);
            Assert.Equal("Error", (string)refused["ResponseStatus"]["Message"]);
        }
    }
}
