/*
 * Carries a terminal's status code with its cash operator and period.
 */
using System;

public class ResultStatusTerminal
{
    public String CashOperator { get; set; }

    public String Period { get; set; }

    public int Status { get; set; }
}
