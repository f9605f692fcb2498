/*
 * Holds the outcome of one task dialog for a prompt's response callback: which button closed it,
 * the chosen radio and command button indexes, the verification box state and whether a link was
 * clicked, all fixed at construction.
 */
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR.Shared
{
    public class Result
    {
        public Result(DialogResult result, int radioButtonResult, int commandButtonResult, bool verificationChecked, bool linkClickedResult)
        {
            DlgResult = result;
            RadioButtonResult = radioButtonResult;
            CommandButtonResult = commandButtonResult;
            VerificationChecked = verificationChecked;
            LinkClicked = linkClickedResult;
        }
  
        public DialogResult DlgResult { get; private set; }
        public int RadioButtonResult { get; private set; }
        public int CommandButtonResult { get; private set; }
        public bool VerificationChecked { get; private set; }
        public bool LinkClicked { get; private set; }

    }

}
