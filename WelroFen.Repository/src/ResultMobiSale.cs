/*
 * Carries a sale outcome: success flag, ticket, sale date, error number and message.
 */
using System;

public class ResultMobiSale
{
    public Boolean BSUCESS { get; set; }
    public String ticket { get; set; }

    public DateTime data_venda { get; set; }

    public int ERRORNUMBER { get; set; }

    public String ERRORMESSAGE { get; set; }
}
