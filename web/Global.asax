<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        new Kingdee.BOS.ServiceInterface.KDServiceHost().Init();
    }
</script>
