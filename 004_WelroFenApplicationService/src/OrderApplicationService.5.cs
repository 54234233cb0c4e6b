using VelviTix.Core.ViewModels.DAV;
using VelviTix.Core.ViewModels.Exceptions;
using WelroFen.Repository;
using WelroFen.Repository.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace WelroFen.ApplicationService
{
    public partial class OrderApplicationService
    {
        public Task<bool> PostReturnFinalStatus(List<ReturnException> listaException, bool indicaTreatment)
        {
            return PutTreatment(listaException);
        }

        public Task<bool> PutExceptionSac(List<ReturnException> listaException)
        {
            return PostTreatment(listaException);
        }

        public Task<bool> PostExceptionDeliveryFailed(DAV dav, bool atualizaReturn)
        {
            return PostException(dav, "DELIVERY_FAILED");
        }

        public Task<bool> PostCancelamentoParcial(DAV dav, bool geraCredito)
        {
            return PostException(dav, "CANCEL");
        }

        public async Task<bool> PutCancelPedido(DAV dav)
        {
            bool success = false;
            foreach (var fulfillment in new OrderRepository("").GetFulffilmentID(dav.PEDIDO))
            {
                dav.OrderId = fulfillment.OrderId;
                dav.Id = fulfillment.FulfilmentId;
                success = await ShipToPutFinalStatus(dav);
            }
            return success;
        }

        public void DeleteLogOmsPedido(int pedido)
        {
            new LogPedidoOmsRepository().Delete(pedido);
        }

        public async Task<bool> PostGetPedido(DAV dav, int contador, int? sequencial)
        {
            Util util = new Util();
            string codFilial = util.GetCodigoNomeFilial().COD_FILIAL.Trim();
            string baseAddress = util.DbGetFxParametroLojaValue("OMS_URL_POST", codFilial, "").Trim().ToLower();
            string clientId = util.DbGetFxParametroLojaValue("OMS_CLIENT_ID", codFilial, "").Trim().ToLower();
            string senhaId = util.DbGetFxParametroLojaValue("OMS_SENHA", codFilial, "").Trim();
            string data = string.Empty;
            string urlData = string.Empty;

            if (!baseAddress.EndsWith("/"))
            {
                baseAddress = baseAddress + "/";
            }

            try
            {
                var order = new OrderRepository("").GetOrder(dav.PEDIDO, codFilial, clientId, dav.ChannelId, dav.OrderId, contador, sequencial);
                if (order == null)
                {
                    return false;
                }

                data = JsonConvert.SerializeObject(order);
                urlData = clientId + "/channels/" + dav.ChannelId.ToLower() + "/orders";

                using (var welrofenservice = new HttpClient())
                {
                    welrofenservice.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(clientId + ":" + senhaId))));
                    welrofenservice.DefaultRequestHeaders.Add("ContentType", "application/json");
                    welrofenservice.BaseAddress = new Uri(baseAddress);

                    HttpResponseMessage responseMessage = await welrofenservice.PostAsync(urlData, new StringContent(data, Encoding.UTF8, "application/json"));
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        string details = await responseMessage.Content.ReadAsStringAsync();
                        new LogCustomException(1270, "PostGetPedido", dav.PEDIDO, Envio.Enviado, TipoEnvio.OMS_ENVIO, TipoServico.OMS_FUNCAO_POST, data, urlData, details, $" Pedido: {dav.PEDIDO} OrderId: {dav.OrderId} ", dav.OrderId, dav.Id);
                    }

                    return responseMessage.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                new LogCustomException(1271, "PostGetPedido", dav.PEDIDO, Envio.Enviado, TipoEnvio.OMS_ENVIO, TipoServico.OMS_FUNCAO_POST, data, urlData, ex.StackTrace, ex.Message, dav.OrderId, dav.Id);
                return false;
            }
        }
    }
}
