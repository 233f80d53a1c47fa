/*
 * Provides hard-coded onboarding checklist data for a stage selector and its task list. The
 * constructor builds five stages in order, with only the offer-letter stage marked available, and
 * starts with the first stage's tasks selected. When a stage is picked,
 * SelectedStageChangedCommand finds it in ChecklistData and publishes that stage's id and tasks.
 * The selection properties are plain auto-properties, so they are announced by explicit
 * OnPropertyChanged calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using VirtualTracker.Common;
using VirtualTracker.Enums;
using VirtualTracker.Models;

namespace VirtualTracker.ViewModels
{
    /// <summary>
    /// Checklist view model
    /// </summary>
    public class ChecklistViewModel : BaseViewModel
    {
        public ICommand SelectedStageChangedCommand { get; private set; }
        public ObservableCollection<ChecklistStage> ChecklistData { get; set; }
        public ObservableCollection<ChecklistStage> ChecklistStages { get; set; }
        public ObservableCollection<ChecklistTask> SelectedChecklistTasks { get; set; }
        public ChecklistStageEnum SelectedChecklistStageId { get; set; }

        public ChecklistViewModel()
        {
            // The command must receive the same ChecklistStage instance that is held in
            // ChecklistData. A stage that is not in the list makes IndexOf return -1, and the
            // indexer then throws ArgumentOutOfRangeException.
            SelectedStageChangedCommand = new Command<ChecklistStage>((item) =>
            {
                int checkpointIndex = ChecklistData.IndexOf(item);
                this.SelectedChecklistStageId = ChecklistData[checkpointIndex].StageId;
                this.SelectedChecklistTasks = ChecklistData[checkpointIndex].Tasks;
                // These auto-properties do not notify on their own, so the change events are
                // raised here. Without them, the bound task list would keep showing the previous
                // stage.
                OnPropertyChanged("SelectedChecklistTasks");
                OnPropertyChanged("SelectedChecklistStageId");
            });

            //Fill test/dummy data to the check points list
            ChecklistData = new ObservableCollection<ChecklistStage>();

            //Offer letter--------
            ChecklistData.Add(new ChecklistStage {
                StageId = ChecklistStageEnum.OfferLetter,                
                IsAvailable = true,
                Tasks = new ObservableCollection<ChecklistTask>
                {
                    new ChecklistTask{
                        // TaskName holds the enum member's name as text, and each due date is
                        // worked out from DateTime.Now when the view model is constructed. Here
                        // the due date is 45 minutes after construction.
                        TaskName = ChecklistTaskEnum.ReviewOrderAndCompensation.ToString(),
                        TaskDueDate = DateTime.Now.AddMinutes(45),
                        IsAvailable=true,
                        Description="Read and Review your offer for a new position at Contoso"
                    }
                }
            });

            //Screening--------
            ChecklistData.Add(new ChecklistStage
            {
                StageId = ChecklistStageEnum.Screening,
                IsAvailable = false,
                Tasks = new ObservableCollection<ChecklistTask>
                {
                    new ChecklistTask{
                        // The three screening tasks have different due dates: one day plus 25
                        // minutes, 45 minutes, and the moment of construction. The stage and all
                        // its tasks are marked unavailable.
                        TaskName = ChecklistTaskEnum.BackgroundCheck.ToString(),
                        TaskDueDate = DateTime.Now.AddDays(1).AddMinutes(25),
                        IsAvailable=false,
                    },
                    new ChecklistTask{
                        TaskName = ChecklistTaskEnum.DrugScreening.ToString(),
                        TaskDueDate = DateTime.Now.AddMinutes(45),
                        IsAvailable=false,
                    },
                    new ChecklistTask{
                        TaskName = ChecklistTaskEnum.HealthScreening.ToString(),
                        TaskDueDate = DateTime.Now ,
                        IsAvailable=false,
                    }
                }
            });
            //Credentialing--------
            ChecklistData.Add(new ChecklistStage
            {
                StageId = ChecklistStageEnum.Credentialing,
                IsAvailable = false,
                Tasks = new ObservableCollection<ChecklistTask>()
            });

            //Access--------
            ChecklistData.Add(new ChecklistStage
            {
                StageId = ChecklistStageEnum.Access,
                IsAvailable = false,
                Tasks = new ObservableCollection<ChecklistTask>()
            });

            //Orientation--------
            ChecklistData.Add(new ChecklistStage
            {
                StageId = ChecklistStageEnum.Orientation,
                IsAvailable = false,                
                Tasks = new ObservableCollection<ChecklistTask>()
            });

            // Starts the task list on the offer-letter stage. SelectedChecklistStageId is not set
            // here, so it keeps the enum's default value until a stage is selected.
            this.SelectedChecklistTasks = ChecklistData[0].Tasks;
        }
    }//End of class ChecklistViewModel
}//End of namespace VirtualTracker.ViewModels
