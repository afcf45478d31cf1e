/*
 * Pairs a YearCalendar view with the YearModel that drives it, as one tab item. Each constructor
 * builds the view, then builds a model for the current year or for a given year, then makes that
 * model the view's DataContext. Last, it copies the model's year number into Header. Each setter
 * raises a property-changed notification through BaseModel.
 */
using System.Linq.Expressions;
using Termostat.Common;
namespace YearClendar
{
  public  class Tabitem:BaseModel
  { 
        int _Header;
    
        YearCalendar _Content;
   
        YearModel _ItemContext;

        public Tabitem()
        {
            this.Content = new YearCalendar();
            this.ItemContext = new YearModel();
            this.Content.DataContext = this.ItemContext;
            this.Header = this.ItemContext.Yearheader;
        }
        public Tabitem(int __Yearheader)
        {
            this.Content = new YearCalendar();
            this.ItemContext = new YearModel(__Yearheader);
            this.Content.DataContext = this.ItemContext;
            this.Header = this.ItemContext.Yearheader;
        }
        /// <summary>
        /// Raises notifications for all three properties together, so bindings read them again even
        /// when no setter ran.
        /// </summary>
        public void OnUpdate()
        {

            OnPropertyChanged(()=>this.Header);
            OnPropertyChanged(()=>this.Content);
            OnPropertyChanged(()=>this.ItemContext);

        }
        /// <summary>
        /// Header is set from ItemContext.Yearheader only in the constructors, so a later change to
        /// the model's year does not reach it.
        /// </summary>
        public int Header
        {
            get { return _Header; }
            set { 
            
                
                    _Header = value;

                OnPropertyChanged(() => this.Header);
            }
        }
        public YearCalendar Content
        {
            get { return _Content; }
            set {
              
                    _Content = value;
                OnPropertyChanged(() => this.Content);
            }
        }
        public YearModel ItemContext
        {
            get { return _ItemContext; }
            set {
              
                    _ItemContext = value;
                OnPropertyChanged(() => this.ItemContext);
            }
        }

    }
}
