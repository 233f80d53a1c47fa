/*
 * Keeps each screening instruction's completion status in the shared
 * CandidateSubmission.Current.ScreeningInstructions list in step with its checkbox. A checkbox
 * change, or a tap on an item without paragraph text, leads into MarkInstructionAsComplete, which
 * sets the status and writes the instruction back into the list. A tap on an item that has
 * paragraph text instead sends a messaging-center request, with the instruction as payload, to
 * show that text.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using VirtualTracker.ViewModels;
using VirtualTracker.Resources;
using Microsoft.AppCenter.Analytics;
using VirtualTracker.Helpers;
using VirtualTracker.Controls;
using VirtualTracker.Models;
using Xamarin.Forms.Maps;
using VirtualTracker.Constants;
using static VirtualTracker.Helpers.Messaging.MessagingCenterHelper;
using VirtualTracker.Interfaces;
using VirtualTracker.Helpers.Extensions;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {		
        void ScreeningInstruction_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var checkbox = (CheckBox)sender;

            var instruction = (ScreeningInstructionResponse)checkbox.BindingContext;

            MarkInstructionAsComplete(instruction, checkbox);
        }
        
        void InstructionTapped(object sender, EventArgs e)
        {
            var itemTapped = (Frame)sender;

            var instruction = (ScreeningInstructionResponse)itemTapped.BindingContext;

            // The checkbox is found by walking from the tapped Frame into its StackLayout. If none
            // is found, the tap toggles nothing and the status stays as it was.
            var checkBox = itemTapped.GetChild<StackLayout>().GetChild<CheckBox>();

            if (string.IsNullOrEmpty(instruction.TextBlockPayload))
            {
                if (checkBox != null)
                    checkBox.IsChecked = !checkBox.IsChecked;
                MarkInstructionAsComplete(instruction, checkBox);
            }
            else
            {
                MessagingCenter.Send<INavigation, INavigationItem>(Application.Current.MainPage.Navigation, DisplayParagraphMessageCenterType, instruction);
            }
        }

        void MarkInstructionAsComplete(ScreeningInstructionResponse instruction, CheckBox checkBox)
        {
            if (checkBox != null)
            {
                var instructions = CandidateSubmission.Current.ScreeningInstructions;

                // The match is by Id, so the bound instruction object replaces whichever list
                // entry shares its Id.
                var instructionToUpdate = instructions.Find(x => x.Id == instruction.Id);

                var index = instructions.IndexOf(instructionToUpdate);

                // The status follows the checkbox's current state, so unchecking sets it back to
                // NotCompleted.
                bool hasBeenAttested = checkBox.IsChecked;

                if (hasBeenAttested)
                {
                    instruction.Status = (int)InstructionStatus.Completed;
                }
                else
                {
                    instruction.Status = (int)InstructionStatus.NotCompleted;
                }

                CandidateSubmission.Current.ScreeningInstructions[index] = instruction;
           }
        }
    }
}
