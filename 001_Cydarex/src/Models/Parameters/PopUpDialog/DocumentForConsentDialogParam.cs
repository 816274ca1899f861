/*
 * Consent dialog inputs: the document entity and the commands for opening it and for continuing.
 */
using System.Windows.Input;
using Cydarex.Models.Entities;

namespace Cydarex.Models.Parameters
{
	public class DocumentForConsentDialogParam
	{
		public DocumentForConsentEntity DocumentInfo { get; set; }
		public ICommand OpenDocCommand { get; set; }
		public ICommand ContinueCommand { get; set; }
	}
}
